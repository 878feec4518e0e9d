// Stand-in for the engine's Plane (UnityEngine.Plane): dot(normal, p) + distance = 0.
namespace UnityEngine
{
    /// <summary>A plane given by its unit normal and signed distance from the origin.</summary>
    public struct Plane
    {
        public Vector3 normal { get; set; }
        public float distance { get; set; }

        /// <summary>Plane through three points; the normal follows Cross(b - a, c - a).</summary>
        public Plane(Vector3 a, Vector3 b, Vector3 c) { normal = Vector3.Cross(b - a, c - a).normalized; distance = -Vector3.Dot(normal, a); }
    }
}
