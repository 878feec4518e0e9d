// Stand-in for the game engine: Debug (log lines go to the console; debug drawing does nothing).
using System;

namespace UnityEngine
{
    /// <summary>Logging to the console.</summary>
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(text(message)); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + text(message)); }
        public static void LogError(object message) { Console.WriteLine("Error: " + text(message)); }

        /// <summary>Draws a line in the editor's scene view: nothing in the stand-in.</summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0.0f) { }

        static string text(object message) { return message == null ? "Null" : message.ToString(); }
    }
}
