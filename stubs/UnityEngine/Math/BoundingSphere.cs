// Stand-in for the engine's BoundingSphere (UnityEngine.BoundingSphere): a position and a radius.
namespace UnityEngine
{
    /// <summary>A sphere given by its centre and radius.</summary>
    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;

        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
    }
}
