/// <summary>
/// The walkthrough pointer's state.
/// </summary>
public enum FingerState
{
    None,
    Down,
    Moving,
    Up
}
