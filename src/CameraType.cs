/// <summary>
/// How the player may turn a camera element: fixed, horizontal look ranges in degrees, vertical look, full turn, or cranes.
/// </summary>
public enum CameraType
{
    Fixed,
    LookX50,
    LookX100,
    LookX150,
    LookX200,
    LookX250,
    LookYP40,
    LookX360,
    LookCraneHorizontal,
    LookCraneFree,
    LookCraneFree2
}
