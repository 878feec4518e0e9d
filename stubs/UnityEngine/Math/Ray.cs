// Stand-in for the engine's Ray (UnityEngine.Ray): an origin and a unit direction.
namespace UnityEngine
{
    /// <summary>A ray; the direction is normalized.</summary>
    public struct Ray
    {
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin { get; set; }
        public Vector3 direction => m_Direction;
    }
}
