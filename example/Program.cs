using System;
using UnityEngine;

/// <summary>
/// Starts the game in the console: `dotnet run --project example [LEVEL_ID] [--data DIR] [--record FILE | --playback FILE]`, then reads
/// commands from standard input (see GameConsole.help).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        int levelId = -1;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
            {
                Application.persistentDataPath = args[++i];
            }
            else if ((args[i] == "--record" || args[i] == "--playback") && i + 1 < args.Length)
            {
                // The started level's scene gets the recorder (TestRecorder: the file is written or played back).
                if (args[i] == "--record") TestRecorder.recordFile = args[++i];
                else TestRecorder.playbackFile = args[++i];
                LevelScene.addRecorder = true;
            }
            else if (!int.TryParse(args[i], out levelId))
            {
                Console.WriteLine("usage: example [LEVEL_ID] [--data DIR] [--record FILE | --playback FILE]");
                return 2;
            }
        }
        GameConsole.registerScenes();
        string refused = GameConsole.start(levelId);
        if (refused != null)
        {
            Console.WriteLine(refused);
            return 1;
        }
        Console.WriteLine(GameConsole.help);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected)
            {
                Console.WriteLine("> " + line);
            }
            if (!GameConsole.run(line))
            {
                break;
            }
        }
        return 0;
    }
}
