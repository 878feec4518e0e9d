/// <summary>
/// How the first camera of a level is entered.
/// </summary>
public enum FirstCameraMode
{
    FlyIn,
    Spin180
}
