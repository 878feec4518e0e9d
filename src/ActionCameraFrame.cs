using UnityEngine;

/// <summary>
/// The frame shown around an action camera; extent (0..1) is set by CameraControls each frame.
/// </summary>
public class ActionCameraFrame : MonoBehaviour
{
    public float extent;
}
