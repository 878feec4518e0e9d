// Stand-in for the engine's Color (UnityEngine.Color): RGBA floats in 0..1.
namespace UnityEngine
{
    /// <summary>A colour with public float fields r, g, b, a.</summary>
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f, 1f);
    }
}
