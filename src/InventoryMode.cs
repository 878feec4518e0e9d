/// <summary>
/// How inventory items are used: tap to select.
/// </summary>
public enum InventoryMode
{
    SingleClick
}
