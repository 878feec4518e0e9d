// Stand-in for the game engine: immediate-mode GUI (OnGUI). Nothing is drawn: Event.current is a Repaint
// event, labels print nothing and buttons are never pressed.
namespace UnityEngine
{
    public static class GUI
    {
        public static bool changed { get; set; }
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Label(Rect position, string text) { }
        public static bool Button(Rect position, string text) { return false; }
    }

    /// <summary>The styles GUI draws with.</summary>
    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
    }

    public enum TextAnchor { MiddleCenter = 4 }

    /// <summary>The GUI event being processed; the loop sets a fresh Repaint event before each OnGUI call.</summary>
    public class Event
    {
        public static Event current { get; set; } = new Event { type = EventType.Repaint };

        public EventType type { get; set; }
        public int button { get; set; }

        /// <summary>Marks the event as used.</summary>
        public void Use() { type = EventType.Used; }
    }

    public enum EventType { MouseUp = 1, Repaint = 7, Used = 12 }
}
