using UnityEngine.SceneManagement;

/// <summary>
/// Level flow shared by every scene: the chapter tables, the last level played and the secret level.
/// </summary>
public class Menu
{
    /// <summary>
    /// Three chapters of level ids. The level flow follows chapter 2; [2][17] is its last level.
    /// </summary>
    public static int[][] levelMapping = new int[][] {
        new int[] { 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38 },
        new int[] { 41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58 },
        new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18 }
    };

    /// <summary>Id of the level scene started last.</summary>
    public static int lastLevel = 0;

    /// <summary>True from finishLevel until the next level's Start.</summary>
    public static bool finishedLastLevelSignal = false;

    /// <summary>Index of the level id within chapter 2, -1 when it is not there.</summary>
    public static int getLevelIndex(int levelId)
    {
        return System.Array.IndexOf(levelMapping[2], levelId);
    }

    /// <summary>Scene name of a level id.</summary>
    public static string levelSceneName(int levelId)
    {
        return "Level" + levelId;
    }

    /// <summary>Starts what every scene needs.</summary>
    public static void commonInit()
    {
        GameServices.init();
    }

    /// <summary>True when every level of chapter 2 is finished.</summary>
    public static bool isGameSolved()
    {
        foreach (int levelId in levelMapping[2])
        {
            if (PlayerSave.current.levelFinished[levelId - 1] == 0)
            {
                return false;
            }
        }
        return true;
    }

    public static void runSecretLevel()
    {
        SceneManager.LoadScene(levelSceneName(102));
    }
}
