/// <summary>
/// A rest position of an element's state.
/// </summary>
public class Hotspot
{
    public float state;

    public Hotspot(float state)
    {
        this.state = state;
    }
}
