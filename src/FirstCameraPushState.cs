/// <summary>
/// Progress of the level's opening camera move.
/// </summary>
public enum FirstCameraPushState
{
    Opening,
    Playing,
    Played
}
