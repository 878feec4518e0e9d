using UnityEngine;

/// <summary>
/// Sits on the level's root object (tag "Level"): the level id and the level data exported with the scene.
/// </summary>
public class LevelContainer : MonoBehaviour
{
    public int levelId;
    public LevelData levelData;
}
