/*
 * Runs the game from text commands, without a window. It registers the scene builders, checks a
 * level id against the level table and the unlock rules, loads the level, and then moves the
 * engine forward in fixed 1/30 s frames. Each command line is split into words. Points are read
 * either as pixel pairs or as names, which are resolved to screen positions. A press sets the
 * mouse down, moves it frame by frame, releases it and then waits a few frames. state reads the
 * static game, audio and save data into a text report. Program calls registerScenes before start,
 * so the scene that start loads by name has a builder.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The engine's part for a console: registers the scene builders, starts a level, runs frames at a fixed
/// step and carries out typed commands (Program reads them from standard input; tests call run).
/// A point is a registered element's name (full or last part) or a UI object's name, or X Y in pixels.
/// </summary>
public static class GameConsole
{
    /// <summary>
    /// Every frame moves time on by this step, so 0.5 seconds rounds to 15 frames in wait and hold.
    /// </summary>
    public const float step = 1.0f / 30.0f;
    /// <summary>Frames run after a press so its result settles.</summary>
    public const int settleFrames = 5;
    /// <summary>
    /// Printed for any unknown command word. Program also prints it once the level has started.
    /// </summary>
    public const string help = "commands: tap POINT, drag POINT POINT, hold POINT SECONDS, key KEY, pause, wait SECONDS, state, quit (POINT: NAME or X Y)";

    /// <summary>
    /// Level builders are registered first, then the UI scene builders. A scene only has a builder
    /// once both have run.
    /// </summary>
    public static void registerScenes()
    {
        LevelScene.register();
        UiScenes.register();
    }

    /// <summary>
    /// Loads the level's scene (the first of chapter 2 for -1) unless the unlock rule of
    /// CameraControls.Update locks it; returns why it was refused, or null.
    /// </summary>
    public static string start(int levelId = -1)
    {
        // Both are initialised before PlayerSave.current is read for the unlock check below.
        PlayerSave.init();
        Products.init();
        if (levelId == -1)
        {
            // Without an id, the first entry of chapter 2 in Menu.levelMapping is used.
            levelId = Menu.levelMapping[2][0];
        }
        // Level 102 is refused here, before the table check, because LevelScene.levelIds does not
        // contain it even though a Level102 builder exists.
        if (levelId == 102)
        {
            return "Level 102 opens from the main menu: hold its secret target for 8 seconds once chapter 2 is finished.";
        }
        if (Array.IndexOf(LevelScene.levelIds, levelId) == -1)
        {
            return "No level " + levelId + " to start (level ids with code: 1-38, 41-61, 63, 64, 71, 72, 81, 82).";
        }
        // index is zero-based. With 6 levels unlocked, indices 0 to 5 can be played, and index 6
        // is refused as "chapter level 7". gameUnlocked lifts the limit, and also allows levels
        // outside chapter 2 (index -1).
        int index = Menu.getLevelIndex(levelId);
        int unlockedLevels = PlayerSave.current.areLevels6to9Unlocked() ? 9 : 6;
        if ((index == -1 || index >= unlockedLevels) && !PlayerSave.current.gameUnlocked)
        {
            return "Level " + levelId + " is locked: " + (index == -1 ? "a level outside chapter 2" : "chapter level " + (index + 1)) + " needs the full game.";
        }
        SceneManager.LoadScene(Menu.levelSceneName(levelId));
        // One frame runs right after loading, so the new scene has had a frame before the first
        // command arrives.
        frames(1);
        return null;
    }

    public static void frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineLoop.frame(step);
        }
    }

    public static void wait(float seconds)
    {
        // The frame count is rounded up. For example, 0.05 s gives 1.5, which becomes 2 frames.
        // Zero or a negative time runs no frames.
        frames((int)Math.Ceiling(seconds / step));
    }

    /// <summary>Carries out one command line; false after quit.</summary>
    public static bool run(string line)
    {
        // A null separator splits on any whitespace, and empty entries are dropped. Extra spaces
        // are ignored, and a blank line does nothing.
        string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        // at is the index of the next unread word. Each point call moves it past the words it
        // used, so later checks compare it with words.Length.
        int at = 1;
        Vector3? from, to;
        float seconds;
        switch (words[0])
        {
            case "tap":
                // at == words.Length refuses extra words. A tap is a press with no held frames:
                // down and up at the same point.
                if ((from = point(words, ref at)) != null && at == words.Length) press(from.Value, from.Value, 0);
                else Console.WriteLine("usage: tap NAME | tap X Y");
                break;
            case "drag":
                // The two points are read in order. The 10 held frames move the pointer in a
                // straight line from the first point to the second.
                if ((from = point(words, ref at)) != null && (to = point(words, ref at)) != null && at == words.Length) press(from.Value, to.Value, 10);
                else Console.WriteLine("usage: drag X1 Y1 X2 Y2 (or names)");
                break;
            case "hold":
                // Exactly one word must follow the point, and it gives the seconds. For example,
                // "hold 100 200 0.5" reads the point, leaves at at 3 (words.Length - 1) and holds
                // for 15 frames.
                if ((from = point(words, ref at)) != null && at == words.Length - 1 && number(words[at], out seconds)) press(from.Value, from.Value, (int)Math.Ceiling(seconds / step));
                else Console.WriteLine("usage: hold X Y SECONDS (or NAME SECONDS)");
                break;
            case "key":
                // Enum.TryParse would also accept a number such as "5" as a KeyCode. The
                // int.TryParse check refuses numbers, so only key names (any case) are accepted.
                if (words.Length == 2 && Enum.TryParse(words[1], true, out KeyCode key) && !int.TryParse(words[1], out _))
                {
                    Input.pressKey(key);
                    frames(1 + settleFrames);
                }
                else Console.WriteLine("usage: key KEY (a KeyCode name, e.g. U)");
                break;
            case "pause":
                // Pausing and resuming at once, followed by one frame, lets the game handle a full
                // pause and resume cycle.
                EngineLoop.pause(true);
                EngineLoop.pause(false);
                frames(1);
                break;
            case "wait":
                if (words.Length == 2 && number(words[1], out seconds)) wait(seconds);
                else Console.WriteLine("usage: wait SECONDS");
                break;
            case "state":
                // Every line of state ends with a newline already, so Write is used rather than
                // WriteLine.
                Console.Write(state());
                break;
            case "quit":
                // Returning false makes Program stop reading input.
                return false;
            default:
                Console.WriteLine(help);
                break;
        }
        return true;
    }

    private static bool number(string word, out float value)
    {
        // The invariant culture makes '.' the decimal separator whatever the system locale is.
        return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>Reads X Y or a name at words[at]; null (with a message for an unknown name) when it can't.</summary>
    private static Vector3? point(string[] words, ref int at)
    {
        if (at >= words.Length)
        {
            // No message is printed here. The command's usage line reports a missing point.
            return null;
        }
        // A number always starts an X Y pair. If Y is missing or is not a number, the result is
        // null and at does not move. This also means a name made only of digits is never looked
        // up.
        if (number(words[at], out float x))
        {
            if (at + 1 < words.Length && number(words[at + 1], out float y))
            {
                at += 2;
                return new Vector3(x, y, 0);
            }
            return null;
        }
        Vector3? found = locate(words[at]);
        if (found == null)
        {
            Console.WriteLine("No element or UI object named " + words[at] + " in view.");
            return null;
        }
        at++;
        return found;
    }

    /// <summary>Screen position of a registered element (through the main camera) or of a UI object.</summary>
    public static Vector3? locate(string name)
    {
        // Elements are only searched while a Main Camera exists. Otherwise only UI objects can be
        // found.
        GameObject cameraObject = GameObject.Find("Main Camera");
        for (int i = 0; cameraObject != null && i < CameraControls.elementCount; i++)
        {
            Element element = CameraControls.elements[i];
            // A name matches either the whole element name or its last dotted part, so "button1"
            // matches an element named "mine.button1". The first active match decides the result,
            // even if it is off screen.
            if ((element.name == name || element.name.EndsWith("." + name)) && element.gameObject != null && element.gameObject.activeInHierarchy)
            {
                Vector3 screen = cameraObject.GetComponent<Camera>().WorldToScreenPoint(element.gameObject.transform.position);
                // z > 0 means the element is in front of the camera. A point outside the screen
                // rectangle gives null, and the UI objects are not tried.
                bool inView = screen.z > 0 && screen.x >= 0 && screen.x <= Screen.width && screen.y >= 0 && screen.y <= Screen.height;
                return inView ? new Vector3(screen.x, screen.y, 0) : (Vector3?)null;
            }
        }
        GameObject ui = GameObject.Find(name);
        RectTransform rect = ui == null ? null : ui.GetComponent<RectTransform>();
        // The RectTransform position is used as it is, because UI objects are placed in screen
        // pixels.
        return rect == null ? (Vector3?)null : new Vector3(rect.position.x, rect.position.y, 0);
    }

    /// <summary>Button down at from, held for heldFrames frames moving to to, released there; then settles.</summary>
    public static void press(Vector3 from, Vector3 to, int heldFrames)
    {
        Input.setMouse(from, true);
        frames(1);
        // The mouse stays down for one frame at from. The step i / heldFrames reaches 1 on the
        // last held frame, so that frame is at to. With zero held frames the loop is skipped and
        // nothing is divided by zero.
        for (int i = 1; i <= heldFrames; i++)
        {
            Input.setMouse(Vector3.Lerp(from, to, (float)i / heldFrames), true);
            frames(1);
        }
        Input.setMouse(to, false);
        // In total a tap takes 1 + 0 + 6 = 7 frames, and a drag takes 1 + 10 + 6 = 17.
        frames(1 + settleFrames);
    }

    /// <summary>What `state` prints: scenes, level, camera, inventory, quests, progress, achievements.</summary>
    public static string state()
    {
        StringBuilder text = new StringBuilder();
        text.AppendLine("scenes: " + string.Join(", ", EngineLoop.loadedScenes));
        // Level details are printed only while a "Level"-tagged object exists and the camera stack
        // has entries. Otherwise the report shows just scenes, sound, progress and achievements.
        if (GameObject.FindWithTag("Level") != null && CameraControls.cameraStack.Count > 0)
        {
            text.AppendLine("level: " + CameraControls.levelContainer.levelId + " (chapter level " + CameraControls.levelNumber + ")");
            // The last entry of cameraStack is reported as the current camera.
            CameraControls.EscapeCamera top = CameraControls.cameraStack[CameraControls.cameraStack.Count - 1];
            text.AppendLine("camera: " + top.reference.name + ", stack depth " + CameraControls.cameraStack.Count + ", turned " + top.axisX.ToString("0", CultureInfo.InvariantCulture) + " degrees");
            string[] slots = CameraControls.inventory.Select(item => item == null ? "-" : LevelBase.items[item.itemId]).ToArray();
            // The selected slot is shown counting from 1. A value of -1 prints "none".
            text.AppendLine("inventory: " + string.Join(" ", slots) + ", selected slot " + (CameraControls.selectedItemIndex == -1 ? "none" : (CameraControls.selectedItemIndex + 1).ToString()));
            text.AppendLine("open quests: " + (LevelBase.openQuests.Count == 0 ? "none" : string.Join(", ", LevelBase.openQuests)));
            if (WalkthroughSystem.isPlaying())
            {
                Vector3 pointer = InGameUI.pointer.GetComponent<RectTransform>().position;
                text.AppendLine("walkthrough pointer: " + pointer.x.ToString("0", CultureInfo.InvariantCulture) + " " + pointer.y.ToString("0", CultureInfo.InvariantCulture));
            }
            if (InGameUI.note != null && InGameUI.note.gameObject.activeSelf)
            {
                text.AppendLine("note open: " + InGameUI.note.text.text);
            }
            if (StandInLevel.mineMark != null)
            {
                Transform mark = StandInLevel.mineMark.transform;
                Mesh mesh = mark.GetComponent<MeshFilter>().sharedMesh;
                // Vertices are turned into world positions and rounded to two decimals. Adding 0f
                // changes -0 into 0, so "-0" is never printed, and Distinct drops vertices that
                // share a position.
                string[] corners = mesh.vertices.Select(v => mark.TransformPoint(v))
                    .Select(v => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", v.x + 0f, v.y + 0f, v.z + 0f)).Distinct().ToArray();
                text.AppendLine("mine mark: " + mesh.triangles.Length / 3 + " triangles, world vertices " + string.Join(" ", corners));
            }
        }
        AudioSource track = AudioPlayer.soundtrackSource;
        // The soundtrack, stopped sources and silent sources are left out. Sources with any
        // spatial blend also show the name of their object.
        string[] sounds = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s != track && s.isPlaying && s.volume > 0.0f)
            .Select(s => s.clip.name + (s.spatialBlend > 0.0f ? " at " + s.name : "")).ToArray();
        text.AppendLine("soundtrack: " + (track != null && track.isPlaying ? track.clip.name : "stopped") + ", sounds playing: " + (sounds.Length == 0 ? "none" : string.Join(", ", sounds)));
        // Level ids start at 1, while the save arrays start at 0, so id 1 is read from index 0.
        int[] finished = Enumerable.Range(1, PlayerSave.levelCount).Where(id => PlayerSave.current.levelFinished[id - 1] != 0).ToArray();
        string[] notes = Enumerable.Range(1, PlayerSave.levelCount).Where(id => PlayerSave.current.notesCollected[id - 1] != 0)
            .Select(id => id + ":" + PlayerSave.current.notesCollected[id - 1]).ToArray();
        text.AppendLine("finished levels: " + (finished.Length == 0 ? "none" : string.Join(", ", finished)));
        text.AppendLine("notes (level:bits): " + (notes.Length == 0 ? "none" : string.Join(", ", notes)));
        string[] achievements = GooglePlayGames.PlayGamesPlatform.unlockedAchievements();
        text.AppendLine("achievements: " + (achievements.Length == 0 ? "none" : string.Join(", ", achievements)));
        return text.ToString();
    }
}
