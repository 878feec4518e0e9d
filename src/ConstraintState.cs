/// <summary>
/// An animated state value (0..1 by default). LevelBase drives it: current moves from
/// currentAtStamp at direction per second, starting delay seconds after stamp, until it reaches
/// target; commited holds the last value it settled on, displayed the last value shown.
/// </summary>
public class ConstraintState
{
    /// <summary>The value last shown on the scene object (CameraControls syncs it).</summary>
    public float displayed;
    public float current;
    /// <summary>Where the running animation stops.</summary>
    public float target;
    /// <summary>The value the state last settled on.</summary>
    public float commited;
    public float min = 0.0f;
    public float max = 1.0f;
    public RepeatMode repeatMode = RepeatMode.Clamp;
    /// <summary>LevelTime.time when the running animation was started.</summary>
    public float stamp = -1.0f;
    public float currentAtStamp;
    /// <summary>Speed in state units per second; 0 when no animation runs.</summary>
    public float direction;
    public float delay;
}
