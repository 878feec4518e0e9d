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

    /// <summary>How a commit over a saved game that changed since it was opened is settled: the longer
    /// play time is kept.</summary>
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
        public long version;
        public string description = "";
        public byte[] data = new byte[0];
        public TimeSpan TotalTimePlayed { get; set; }
    }

    /// <summary>File format: version (long), play time seconds (double), description, data length, data.</summary>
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
                game.version = reader.ReadInt64();
                game.TotalTimePlayed = TimeSpan.FromSeconds(reader.ReadDouble());
                game.description = reader.ReadString();
                game.data = reader.ReadBytes(reader.ReadInt32());
            }
            return game;
        }

        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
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

        /// <summary>
        /// Writes the data. When the stored game was committed since this one was opened, the one with
        /// the longer play time is kept (UseLongestPlaytime, the only strategy).
        /// </summary>
        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            if (!ready())
            {
                callback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            SavedGameMetadata opened = (SavedGameMetadata)metadata;
            SavedGameMetadata stored = load(opened.filename);
            SavedGameMetadata game = new SavedGameMetadata
            {
                filename = opened.filename,
                version = stored.version + 1,
                TotalTimePlayed = updateForMetadata.playedTime ?? opened.TotalTimePlayed,
                description = updateForMetadata.description ?? opened.description,
                data = updatedBinaryData
            };
            if (stored.version != opened.version && stored.TotalTimePlayed > game.TotalTimePlayed)
            {
                callback(SavedGameRequestStatus.Success, stored);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path(game.filename)));
            using (BinaryWriter writer = new BinaryWriter(File.Create(path(game.filename))))
            {
                writer.Write(game.version);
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
