/// <summary>The player's choice about signing in to game services, kept in the player save.</summary>
public enum GameServicesState
{
    DontCare,
    UseGameServices,
    DontUseGameServices
}
