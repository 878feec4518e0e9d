// Stand-in for the game services plug-in's platform: a local player that always signs in, and
// achievements kept in Application.persistentDataPath/PlayGames/achievements.txt.
using System;
using System.IO;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    /// <summary>The local player (stand-in): sign-in always succeeds.</summary>
    public class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated { get; internal set; }

        /// <summary>
        /// Sign-in here succeeds at once, with no sign-in screen and no network, unlike the
        /// plug-in, whose sign-in can fail or be cancelled.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            if (PlayGamesPlatform.DebugLogEnabled)
                Debug.Log("PlayGames: local player signed in");
            callback(true);
        }
    }

    /// <summary>The services platform that Activate installs as Social.Active.</summary>
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance = null;

        public static bool DebugLogEnabled { get; set; }

        private readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

        private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            SavedGame = new SavedGameClient(() => user.authenticated && configuration.savedGamesEnabled);
        }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                    instance = new PlayGamesPlatform(new PlayGamesClientConfiguration());
                return instance;
            }
        }

        /// <summary>Starts a new platform instance (signed out) with the configuration.</summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            instance = new PlayGamesPlatform(configuration);
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => user;

        public ISavedGameClient SavedGame { get; }

        public void SignOut()
        {
            user.authenticated = false;
        }

        private static string achievementsPath()
        {
            return Path.Combine(Application.persistentDataPath, "PlayGames", "achievements.txt");
        }

        /// <summary>Stand-in only: the ids of the unlocked achievements.</summary>
        public static string[] unlockedAchievements()
        {
            return File.Exists(achievementsPath()) ? File.ReadAllLines(achievementsPath()) : new string[0];
        }

        /// <summary>Progress 100 unlocks the achievement; fails while signed out.</summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            // Only progress of 100 or more changes anything here, whereas the plug-in also records
            // partial progress of incremental achievements.
            if (!user.authenticated)
            {
                callback?.Invoke(false);
                return;
            }
            if (progress >= 100 && !unlockedAchievements().Contains(achievementID))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(achievementsPath()));
                File.AppendAllLines(achievementsPath(), new[] { achievementID });
                if (DebugLogEnabled)
                    Debug.Log("PlayGames: achievement unlocked " + achievementID);
            }
            callback?.Invoke(true);
        }

        /// <summary>Prints the unlocked achievements.</summary>
        public void ShowAchievementsUI()
        {
            // Writes the list to the log instead of opening the plug-in's achievements screen.
            string[] unlocked = unlockedAchievements();
            Debug.Log("Achievements unlocked: " + (unlocked.Length == 0 ? "none" : string.Join(", ", unlocked)));
        }
    }
}
