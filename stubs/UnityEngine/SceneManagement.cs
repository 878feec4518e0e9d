// Stand-in for the game engine: scene loading through the scene builders registered with EngineLoop.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    /// <summary>A loaded (or requested) scene.</summary>
    internal class SceneData
    {
        internal string name;
        internal LoadSceneMode mode;
    }

    /// <summary>A handle to a scene; invalid when the scene is neither loaded nor requested.</summary>
    public struct Scene
    {
        internal SceneData data;
        public bool IsValid() { return data != null; }
    }

    /// <summary>Loads scenes at step 2 of the next frame (see EngineLoop.frame).</summary>
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            EngineLoop.pendingLoads.Add(new SceneData { name = sceneName, mode = mode });
        }

        /// <summary>A loaded scene, or one whose load was asked for, by name.</summary>
        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData s in EngineLoop.scenes) if (s.name == name) return new Scene { data = s };
            foreach (SceneData s in EngineLoop.pendingLoads) if (s.name == name) return new Scene { data = s };
            return new Scene();
        }
    }
}
