// Stand-in for the game engine: Time, Input, KeyCode, Screen and Application, set by the frame loop and the example.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>Frame time, set by EngineLoop.frame.</summary>
    public static class Time
    {
        public static float time { get; set; }
        public static float deltaTime { get; set; }
    }

    /// <summary>Mouse (button 0) and keys. setMouse and pressKey feed it; the edges are computed at the start of each frame.</summary>
    public static class Input
    {
        static bool held, heldFrame, heldBefore, down, up;
        static List<KeyCode> queued = new List<KeyCode>(), keys = new List<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetMouseButton(int button) { return button == 0 && heldFrame; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
        /// <summary>True in the frame after pressKey(key).</summary>
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }

        /// <summary>Stand-in only: moves the pointer and sets whether button 0 is held (edges appear at the next frame).</summary>
        public static void setMouse(Vector3 position, bool held)
        {
            mousePosition = position;
            Input.held = held;
        }

        /// <summary>Stand-in only: the key is down for the next frame only.</summary>
        public static void pressKey(KeyCode key) { queued.Add(key); }

        internal static void beginFrame()
        {
            heldFrame = held;
            down = held && !heldBefore;
            up = !held && heldBefore;
            heldBefore = held;
            keys = queued;
            queued = new List<KeyCode>();
        }

        internal static void reset()
        {
            held = heldFrame = heldBefore = down = up = false;
            mousePosition = Vector3.zero;
            queued.Clear();
            keys.Clear();
        }
    }

    /// <summary>Key codes, with the engine's values.</summary>
    public enum KeyCode
    {
        I = 105, U = 117,
    }

    /// <summary>Screen size in pixels (settable in the stand-in).</summary>
    public static class Screen
    {
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
    }

    /// <summary>Application paths.</summary>
    public static class Application
    {
        static string dataPath = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn");

        /// <summary>The folder for save files (settable in the stand-in; created on first use).</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }
    }
}
