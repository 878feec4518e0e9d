// Stand-in for the engine: box and sphere colliders, intersected in their own (oriented, scaled) space.
using System;

namespace UnityEngine
{
    /// <summary>A shape that Physics queries can hit.</summary>
    public abstract class Collider : Component
    {
        /// <summary>First contact of a sphere of this radius (0: a ray) moving from origin along the unit
        /// direction. Origins already inside give no ray hit, and a sphere-cast hit at distance 0.</summary>
        internal abstract bool cast(Vector3 origin, Vector3 dir, float radius, out RaycastHit hit);
        /// <summary>Distance from a world point to the shape (0 inside).</summary>
        internal abstract float distanceTo(Vector3 p);

        internal RaycastHit makeHit(Vector3 point, Vector3 normal, float distance)
        {
            RaycastHit hit = new RaycastHit();
            hit.collider = this;
            hit.point = point;
            hit.normal = normal;
            hit.distance = distance;
            return hit;
        }

        internal static Vector3 abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
    }

    /// <summary>An oriented box: size in the transform's local space, centred on its origin.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;

        // World centre, rotation and half extents.
        private void frame(out Vector3 c, out Quaternion r, out Vector3 h)
        {
            c = transform.localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
            r = transform.rotation;
            h = abs(Vector3.Scale(transform.lossyScale, size)) * 0.5f;
        }

        private static float boxDistance(Vector3 p, Vector3 h)
        {
            return new Vector3(Math.Max(Math.Abs(p.x) - h.x, 0), Math.Max(Math.Abs(p.y) - h.y, 0), Math.Max(Math.Abs(p.z) - h.z, 0)).magnitude;
        }

        private static Vector3 clamp(Vector3 p, Vector3 h)
        {
            return new Vector3(Math.Clamp(p.x, -h.x, h.x), Math.Clamp(p.y, -h.y, h.y), Math.Clamp(p.z, -h.z, h.z));
        }

        internal override float distanceTo(Vector3 p)
        {
            frame(out Vector3 c, out Quaternion r, out Vector3 h);
            return boxDistance(Quaternion.Inverse(r) * (p - c), h);
        }

        internal override bool cast(Vector3 origin, Vector3 dir, float radius, out RaycastHit hit)
        {
            hit = new RaycastHit();
            frame(out Vector3 c, out Quaternion r, out Vector3 h);
            Quaternion ri = Quaternion.Inverse(r);
            Vector3 o = ri * (origin - c), d = ri * dir;
            if (radius <= 0.0f)
            {
                // Slab test; the entry face gives the normal.
                float[] oa = { o.x, o.y, o.z }, da = { d.x, d.y, d.z }, ha = { h.x, h.y, h.z };
                float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
                int axis = -1;
                float sign = 0;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(da[i]) < 1e-12f)
                    {
                        if (Math.Abs(oa[i]) > ha[i]) return false;
                        continue;
                    }
                    float t1 = (-ha[i] - oa[i]) / da[i], t2 = (ha[i] - oa[i]) / da[i];
                    float n = -1;
                    if (t1 > t2) { float t = t1; t1 = t2; t2 = t; n = 1; }
                    if (t1 > tEnter) { tEnter = t1; axis = i; sign = n; }
                    tExit = Math.Min(tExit, t2);
                }
                if (axis < 0 || tEnter > tExit || tEnter < 0) return false;
                Vector3 local = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
                hit = makeHit(origin + dir * tEnter, r * local, tEnter);
                return true;
            }
            // Sphere sweep: the distance from the moving centre to the box is convex along the ray, and its
            // minimum lies within the box's half diagonal of the projection of the box centre.
            Func<float, float> f = t => boxDistance(o + d * t, h) - radius;
            if (f(0) <= 0)
            {
                hit = makeHit(c + r * clamp(o, h), -dir, 0);
                return true;
            }
            float tc = Vector3.Dot(-o, d), reach = h.magnitude;
            float lo = Math.Max(0, tc - reach), hi = Math.Max(0, tc + reach);
            for (int i = 0; i < 80; i++)
            {
                float m1 = lo + (hi - lo) * 0.382f, m2 = lo + (hi - lo) * 0.618f;
                if (f(m1) < f(m2)) hi = m2; else lo = m1;
            }
            float tMin = (lo + hi) * 0.5f;
            if (f(tMin) > 0) return false;
            float a = 0, b = tMin;
            for (int i = 0; i < 80; i++)
            {
                float m = (a + b) * 0.5f;
                if (f(m) > 0) a = m; else b = m;
            }
            Vector3 centre = o + d * b, onBox = clamp(centre, h);
            hit = makeHit(c + r * onBox, r * (centre - onBox).normalized, b);
            return true;
        }
    }

    /// <summary>The primitive sphere's collider: radius 0.5 about the origin, scaled by the largest scale axis.</summary>
    public class SphereCollider : Collider
    {
        private void frame(out Vector3 c, out float rad)
        {
            Vector3 s = abs(transform.lossyScale);
            c = transform.localToWorldMatrix.MultiplyPoint3x4(Vector3.zero);
            rad = 0.5f * Math.Max(s.x, Math.Max(s.y, s.z));
        }

        internal override float distanceTo(Vector3 p)
        {
            frame(out Vector3 c, out float rad);
            return Math.Max(0, (p - c).magnitude - rad);
        }

        internal override bool cast(Vector3 origin, Vector3 dir, float radius, out RaycastHit hit)
        {
            hit = new RaycastHit();
            frame(out Vector3 c, out float rad);
            Vector3 oc = origin - c;
            float reach = rad + radius;
            float b = Vector3.Dot(oc, dir), cc = oc.sqrMagnitude - reach * reach;
            if (cc <= 0)
            {
                if (radius <= 0) return false;
                hit = makeHit(c + oc.normalized * rad, -dir, 0);
                return true;
            }
            float disc = b * b - cc;
            if (disc < 0) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0) return false;
            Vector3 n = (origin + dir * t - c).normalized;
            hit = makeHit(c + n * rad, n, t);
            return true;
        }
    }
}
