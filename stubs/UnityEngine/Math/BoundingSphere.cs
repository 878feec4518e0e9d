// Stand-in for the engine's BoundingSphere (UnityEngine.BoundingSphere): the game reads only its radius.
namespace UnityEngine
{
    /// <summary>A sphere's radius (its centre is not kept: nothing reads it).</summary>
    public struct BoundingSphere
    {
        public float radius;

        public BoundingSphere(Vector3 pos, float rad) { radius = rad; }
    }
}
