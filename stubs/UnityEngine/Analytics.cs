// Stand-in for the game engine: analytics events (the service is not here; each event prints a line).
using System;

namespace UnityEngine.Analytics.Experimental
{
    public static class AnalyticsEvent
    {
        public static void LevelStart(int levelIndex) { Console.WriteLine("Analytics: LevelStart " + levelIndex); }
        public static void LevelComplete(int levelIndex) { Console.WriteLine("Analytics: LevelComplete " + levelIndex); }
    }
}
