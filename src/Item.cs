using UnityEngine;

/// <summary>
/// An inventory entry: the slot's clone of a scene element and the pose it flies in from.
/// </summary>
public class Item
{
    public int itemId;
    public float pickupTimestamp;
    public Element sceneItem;
    public GameObject gameObject;
    public BoundingSphere boundingSphere;
    public Vector3 originalPosition;
    public Quaternion originalRotation;
    public Vector3 originalScale;
}
