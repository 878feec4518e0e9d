// Stand-in for the game services plug-in's client configuration (only what GameServices.cs calls).
namespace GooglePlayGames.BasicApi
{
    /// <summary>Client settings handed to PlayGamesPlatform.InitializeInstance.</summary>
    public class PlayGamesClientConfiguration
    {
        public bool savedGamesEnabled;

        public class Builder
        {
            private bool savedGames;

            public Builder EnableSavedGames()
            {
                savedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration { savedGamesEnabled = savedGames };
            }
        }
    }

    /// <summary>Where an opened saved game is read from (the stand-in always reads its file).</summary>
    public enum DataSource
    {
        ReadCacheOrNetwork
    }
}
