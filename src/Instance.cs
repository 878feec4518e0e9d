/// <summary>
/// One scene object of the level data. Its name is identifier, or parent + "." + identifier.
/// </summary>
public class Instance
{
    public string identifier = string.Empty;
    /// <summary>Dotted path of the parent; string.Empty for root objects.</summary>
    public string parent = string.Empty;
    public Tag[] tags = new Tag[0];
    /// <summary>Interaction groups: a camera's taps reach elements sharing one of them.</summary>
    public int[] groups = new int[0];
    /// <summary>Keyframes sampled by the element's state (0..1).</summary>
    public ObjectFrame[] frames = new ObjectFrame[0];
}
