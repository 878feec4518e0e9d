/// <summary>
/// The exported description of a level scene: one instance per scene object.
/// </summary>
public class LevelData
{
    public Instance[] instances = new Instance[0];
}
