using System.IO;
using UnityEngine;

/// <summary>
/// The player's progress across levels: play time, game services choice, notes, finished levels and
/// broken breakables per level id. Kept in one local file and handed to GameServices for the cloud.
/// </summary>
public class PlayerSave
{
    /// <summary>Per-level arrays are indexed by level id - 1, for ids up to 102.</summary>
    public const int levelCount = 102;
    public const string fileName = "player.save";

    public static PlayerSave current = null;

    public double playTime = 0;
    public GameServicesState useGameServices = GameServicesState.DontCare;
    /// <summary>Bit n set: note n + 1 of the level taken.</summary>
    public byte[] notesCollected = new byte[levelCount];
    public byte[] levelFinished = new byte[levelCount];
    public byte[] allBreakablesOnLevel = new byte[levelCount];
    /// <summary>Set by Products.init from the store on every level start; not saved.</summary>
    public bool gameUnlocked = false;
    private bool levels6to9Unlocked = false;

    public bool areLevels6to9Unlocked()
    {
        return levels6to9Unlocked;
    }

    private static string path()
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    /// <summary>Loads the local save on the first call; later calls (next levels) keep current.</summary>
    public static void init()
    {
        if (current != null)
            return;
        if (!File.Exists(path()))
        {
            current = new PlayerSave();
            return;
        }
        using (BinaryReader reader = new BinaryReader(File.OpenRead(path())))
        {
            current = read(reader);
        }
    }

    /// <summary>Writes the local save and queues the same bytes for the cloud.</summary>
    public static void flush()
    {
        MemoryStream stream = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            writer.Write(current.playTime);
            writer.Write((int)current.useGameServices);
            writer.Write(current.levels6to9Unlocked);
            writer.Write(current.notesCollected);
            writer.Write(current.levelFinished);
            writer.Write(current.allBreakablesOnLevel);
        }
        byte[] data = stream.ToArray();
        File.WriteAllBytes(path(), data);
        GameServices.dataToWriteToCloud = data;
        GameServices.dataToWriteToCloudPlayTime = current.playTime;
    }

    /// <summary>
    /// Replaces current with a save written by flush (the cloud load) and flushes it, so the local
    /// file and the pending cloud write hold it instead of the older local progress.
    /// </summary>
    public static void readSave(BinaryReader reader)
    {
        PlayerSave save = read(reader);
        save.gameUnlocked = current.gameUnlocked;
        current = save;
        flush();
    }

    private static PlayerSave read(BinaryReader reader)
    {
        PlayerSave save = new PlayerSave();
        save.playTime = reader.ReadDouble();
        save.useGameServices = (GameServicesState)reader.ReadInt32();
        save.levels6to9Unlocked = reader.ReadBoolean();
        save.notesCollected = reader.ReadBytes(levelCount);
        save.levelFinished = reader.ReadBytes(levelCount);
        save.allBreakablesOnLevel = reader.ReadBytes(levelCount);
        return save;
    }
}
