// Stand-in for the secret level's script (level 102). The real script belongs with its scene, which is
// not part of this project; this one matches the example's scene (example/LevelScene.cs, "Level102").
using System.Collections.Generic;

/// <summary>
/// The secret level: CameraControls.Start calls initLevel and pushes autoCamera as a 360-degree camera.
/// </summary>
public class LevelBase102
{
    public static Element autoCamera;

    public static void initLevel()
    {
        // Statics survive scene loads: no quests are left from the level played before.
        LevelBase.openQuests = new List<string>();
        autoCamera = CameraControls.registerElement("cam360");
        CameraControls.registerElement("monolith");
    }
}
