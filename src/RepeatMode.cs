/// <summary>
/// How a state leaves min..max: Clamp stops at the bounds, Repeat wraps around (rotators).
/// </summary>
public enum RepeatMode
{
    Clamp,
    Repeat
}
