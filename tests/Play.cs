using System.IO;
using UnityEngine;

/// <summary>
/// Starts a level the way the example does: its scene builders, the frame loop and typed commands, on a
/// fresh data folder unless one is given.
/// </summary>
static class Play
{
    public static string start(int levelId = -1, string data = null)
    {
        EngineLoop.reset();
        GameConsole.registerScenes();
        Application.persistentDataPath = data ?? Directory.CreateTempSubdirectory().FullName;
        PlayerSave.current = null;
        string refused = GameConsole.start(levelId);
        GameConsole.wait(3);
        return refused;
    }

    public static void run(params string[] lines)
    {
        foreach (string line in lines)
        {
            GameConsole.run(line);
        }
    }
}
