using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The "Ads" scene's script: shows an ad, then loads the scene of levelToLoad.
/// </summary>
public class ShowAdAndLoadLevel : MonoBehaviour
{
    public static int levelToLoad = 1;

    void Start()
    {
        Ads.Advertisement.Show(loadLevel);
    }

    private static void loadLevel()
    {
        SceneManager.LoadScene(Menu.levelSceneName(levelToLoad));
    }
}
