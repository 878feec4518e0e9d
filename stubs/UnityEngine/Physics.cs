// Stand-in for the engine: physics queries against the colliders of active objects.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Whether queries hit trigger colliders (the stand-in has no triggers: no effect).</summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Collide = 2 }

    /// <summary>One query hit.</summary>
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    /// <summary>Ray casts, sphere casts and overlaps against box and sphere colliders, with layer masks.</summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        private static IEnumerable<Collider> candidates(int layerMask)
        {
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) != 0)
                    yield return collider;
            }
        }

        private static List<RaycastHit> castAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach (Collider collider in candidates(layerMask))
            {
                if (collider.cast(origin, dir, radius, out RaycastHit hit) && hit.distance <= maxDistance)
                    hits.Add(hit);
            }
            return hits;
        }

        private static bool nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            foreach (RaycastHit hit in hits)
            {
                if (hitInfo.collider == null || hit.distance < hitInfo.distance) hitInfo = hit;
            }
            return hitInfo.collider != null;
        }

        private static int fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int count = System.Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }

        /// <summary>Nearest hit along the ray from origin.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return nearest(castAll(origin, direction, 0, maxDistance, layerMask), out hitInfo);
        }

        /// <summary>Nearest hit along the ray.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>Every hit along the ray (unordered), up to the array's length; returns the count.</summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return fill(castAll(ray.origin, ray.direction, 0, maxDistance, layerMask), results);
        }

        /// <summary>Every collider a sphere swept along the ray touches, up to the array's length.</summary>
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return fill(castAll(ray.origin, ray.direction, radius, maxDistance, layerMask), results);
        }

        /// <summary>Colliders touching or inside the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider.distanceTo(position) <= radius) found.Add(collider);
            }
            return found.ToArray();
        }
    }
}
