/// <summary>
/// Level clock: seconds since the level started (saved time included), set by CameraControls each frame.
/// </summary>
public class LevelTime
{
    public static float time;
    public static float deltaTime;
}
