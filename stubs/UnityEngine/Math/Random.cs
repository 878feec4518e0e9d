// Stand-in for the engine's Random (UnityEngine.Random): pseudo-random values from one shared generator.
namespace UnityEngine
{
    /// <summary>Random values.</summary>
    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        /// <summary>A value in 0..1 (inclusive).</summary>
        public static float value => (float)generator.Next(0, 16777217) / 16777216f;

        /// <summary>A float in min..max (inclusive).</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>A random point inside (or on) the sphere of radius 1.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }
    }
}
