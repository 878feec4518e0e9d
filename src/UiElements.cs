/// <summary>
/// UI buttons a recorded test step can press.
/// </summary>
public enum UiElements
{
    None,
    Back
}
