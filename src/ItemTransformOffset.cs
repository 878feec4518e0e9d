using UnityEngine;

/// <summary>
/// Local pose of an item inside its inventory slot.
/// </summary>
public class ItemTransformOffset
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;

    public ItemTransformOffset(Vector3 position, Quaternion rotation, Vector3 scale)
    {
        this.position = position;
        this.rotation = rotation;
        this.scale = scale;
    }
}
