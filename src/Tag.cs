/// <summary>
/// A named tag on a level instance, e.g. "break" or "fw" with the forward target in properties[0].
/// </summary>
public class Tag
{
    public string name = string.Empty;
    public string[] properties = new string[0];
}
