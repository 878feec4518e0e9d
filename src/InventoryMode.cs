/// <summary>
/// How inventory items are used: tap to select, or drag onto the target.
/// </summary>
public enum InventoryMode
{
    SingleClick,
    Drag
}
