using System.IO;
using System.Linq;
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

    /// <summary>The running level's registered element of that name.</summary>
    public static Element element(string name)
    {
        return CameraControls.elements.Take(CameraControls.elementCount).First(e => e.name == name);
    }

    public static void run(params string[] lines)
    {
        foreach (string line in lines)
        {
            GameConsole.run(line);
        }
    }
}
