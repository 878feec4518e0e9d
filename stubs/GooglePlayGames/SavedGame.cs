// Stand-in for the game services plug-in's cloud saved games: each saved game is a file under
// Application.persistentDataPath/PlayGames. Callbacks run synchronously.
using System;
using System.IO;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus
    {
        Success = 1,
        AuthenticationError = -3
    }

    /// <summary>The conflict strategy asked for; GameServices opens and commits one save at a time, so the
    /// stand-in meets no conflict.</summary>
    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime
    }

    public interface ISavedGameMetadata
    {
        TimeSpan TotalTimePlayed { get; }
    }

    /// <summary>Changes written with a commit; unset values keep the stored ones.</summary>
    public class SavedGameMetadataUpdate
    {
        internal TimeSpan? playedTime;
        internal string description;

        public class Builder
        {
            private readonly SavedGameMetadataUpdate update = new SavedGameMetadataUpdate();

            public Builder WithUpdatedPlayedTime(TimeSpan playedTime)
            {
                update.playedTime = playedTime;
                return this;
            }

            public Builder WithUpdatedDescription(string description)
            {
                update.description = description;
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return update;
            }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
    }

    /// <summary>An opened saved game: its stored state when it was opened.</summary>
    internal class SavedGameMetadata : ISavedGameMetadata
    {
        public string filename;
        public string description = "";
        public byte[] data = new byte[0];
        public TimeSpan TotalTimePlayed { get; set; }
    }

    /// <summary>File format: play time seconds (double), description, data length, data.</summary>
    internal class SavedGameClient : ISavedGameClient
    {
        private readonly Func<bool> ready;

        public SavedGameClient(Func<bool> ready)
        {
            this.ready = ready;
        }

        private static string path(string filename)
        {
            return Path.Combine(Application.persistentDataPath, "PlayGames", filename);
        }

        private static SavedGameMetadata load(string filename)
        {
            SavedGameMetadata game = new SavedGameMetadata { filename = filename };
            if (!File.Exists(path(filename)))
                return game;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path(filename))))
            {
                game.TotalTimePlayed = TimeSpan.FromSeconds(reader.ReadDouble());
                game.description = reader.ReadString();
                game.data = reader.ReadBytes(reader.ReadInt32());
            }
            return game;
        }

        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            // The data source and the conflict strategy are ignored here, and the local file is
            // read as it stands, whereas the plug-in fetches the save from the cloud and resolves
            // conflicting copies with the chosen strategy.
            if (!ready())
            {
                callback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            callback(SavedGameRequestStatus.Success, load(filename));
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            if (!ready())
            {
                completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            completedCallback(SavedGameRequestStatus.Success, ((SavedGameMetadata)metadata).data);
        }

        /// <summary>Writes the data with the updated play time and description.</summary>
        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (!ready())
            {
                callback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            // The opened metadata stays usable after this commit, so the same game can be
            // committed again without reopening, unlike the plug-in, which closes the opened game
            // on commit.
            SavedGameMetadata opened = (SavedGameMetadata)metadata;
            SavedGameMetadata game = new SavedGameMetadata
            {
                filename = opened.filename,
                TotalTimePlayed = updateForMetadata.playedTime ?? opened.TotalTimePlayed,
                description = updateForMetadata.description ?? opened.description,
                data = updatedBinaryData
            };
            Directory.CreateDirectory(Path.GetDirectoryName(path(game.filename)));
            using (BinaryWriter writer = new BinaryWriter(File.Create(path(game.filename))))
            {
                writer.Write(game.TotalTimePlayed.TotalSeconds);
                writer.Write(game.description);
                writer.Write(game.data.Length);
                writer.Write(game.data);
            }
            if (PlayGamesPlatform.DebugLogEnabled)
                Debug.Log("PlayGames: saved game " + game.filename + " committed, play time " + game.TotalTimePlayed);
            callback(SavedGameRequestStatus.Success, game);
        }
    }
}
