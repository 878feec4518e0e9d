using UnityEngine;

/// <summary>
/// A registered scene object of a level: its state, camera settings, sounds and laser data.
/// </summary>
public class Element : ConstraintState
{
    public string name;
    public Instance instance;
    public GameObject gameObject;

    /// <summary>Rotation axis; zero means the state plays the instance's keyframes.</summary>
    public Vector3 axis;
    public Quaternion originalLocalRotation;
    public Vector3 originalLocalScale;
    /// <summary>"_Highlight" of the material at level start.</summary>
    public float originalHighlight;
    /// <summary>"_Highlight" value reached at state 1; 0 when the material is not animated.</summary>
    public float animateMaterialTo;

    public bool focused;
    public bool hit;
    public bool paused;
    public bool usable;
    public bool visible;
    public bool breakable;
    /// <summary>Drags starting on this element go to the level, not the camera.</summary>
    public bool dragPriority;
    public bool invalidateLaser;
    /// <summary>Element that receives this one's hits ("fw" tag).</summary>
    public string forwardId = string.Empty;

    public CameraType cameraType;
    public Element cameraCrane;
    public float cameraMinX;
    public float cameraMaxX;
    public float cameraMinY;
    public float cameraMaxY;
    public float craneX;
    public float craneY;

    public Sound soundSlide;
    public Sound soundActivate;
    public Sound soundLoop;
    public Sound soundHotspot;
    public Sound soundGrab;
    public Sound soundRelease;
    public Sound soundCustom;
    public int soundSkipPlays;
    public float slideStartedTime;
    public float slideStoppedTime;

    /// <summary>Beam length; elements above 10 are lasers.</summary>
    public float laserMaxLength;
    public Element laserHit;
    public GameObject laserHitEffect;
}
