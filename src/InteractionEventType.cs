/// <summary>
/// Input events handed to level code: a tap, a drag frame, the drag's release, and the per-frame update.
/// </summary>
public enum InteractionEventType
{
    Up,
    Drag,
    DragEnd,
    Update
}
