using UnityEngine;

/// <summary>
/// One keyframe of a level instance, in local space.
/// </summary>
public class ObjectFrame
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;
}
