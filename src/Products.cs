using Billing;

/// <summary>In-app products: the full-game purchase unlocks every level.</summary>
public static class Products
{
    public const string fullGame = "full_game";

    /// <summary>Asks the store whether the full game is bought.</summary>
    public static void init()
    {
        PlayerSave.current.gameUnlocked = Store.isPurchased(fullGame);
    }
}
