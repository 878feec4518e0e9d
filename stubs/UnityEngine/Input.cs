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
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
        PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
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
