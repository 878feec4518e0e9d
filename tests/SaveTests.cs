/*
 * Checks the persistence paths: level saves written on a key or on pause and read back at start,
 * the player save flushed locally and to the Play Games cloud, and the game-services choice. snap
 * turns the running level into one comparable string, and puzzles captures the puzzles' serialized
 * bytes. setService and resetServices write GameServices' private static flags by reflection to
 * mimic a fresh launch or a cloud load in flight. Passing the same folder to Play.start twice
 * models restarting on one device.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SaveTests
{
    /// <summary>
    /// From the state restored after the key-U save, these taps solve the rest and leave through
    /// the door.
    /// </summary>
    static readonly string[] solveRest = {
        "tap button3", "wait 1", "tap back", "wait 2", "tap areaAim", "wait 2", "tap rotator1",
        "tap rotator2", "tap rotator2", "wait 2", "tap back", "wait 2", "tap areaCubes", "wait 2", "tap cell10",
        "wait 1", "tap cell01", "wait 2", "tap back", "wait 2", "tap slot1", "tap door", "wait 3" };

    /// <summary>Element states and places, camera stack, inventory and quests of the running level.</summary>
    static string snap()
    {
        // Each element adds name, current to two decimals, visible, then its position and its
        // rotation applied to (1,1,1) as six numbers, so any moved, turned or hidden element
        // changes the string.
        var states = CameraControls.elements.Take(CameraControls.elementCount).Select(e => e.name + "=" + e.current.ToString("0.00") + e.visible
            + string.Join(" ", new[] { e.gameObject.transform.position, e.gameObject.transform.rotation * Vector3.one }.SelectMany(v => new[] { v.x, v.y, v.z }).Select(f => f.ToString("0.00"))));
        // Sections are joined by '|': elements, camera stack names, inventory item ids with -1 for
        // an empty slot, then open quests in order.
        return string.Join(";", states) + "|" + string.Join(",", CameraControls.cameraStack.Select(c => c.reference.name))
            + "|" + string.Join(",", CameraControls.inventory.Select(i => i == null ? -1 : i.itemId)) + "|" + string.Join(",", LevelBase.openQuests);
    }

    /// <summary>What the level's puzzles save.</summary>
    static byte[] puzzles()
    {
        MemoryStream stream = new MemoryStream();
        StandInLevel.save(new BinaryWriter(stream));
        return stream.ToArray();
    }

    static void setService(string field, bool value)
    {
        typeof(GameServices).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }

    /// <summary>A new run of the app: game services not yet started, nothing queued for the cloud.</summary>
    static void resetServices()
    {
        setService("inited", false);
        setService("canSave", false);
        setService("requestRemoteSaveSignal", true);
        GameServices.dataToWriteToCloud = null;
    }

    static double cloudTime()
    {
        double time = -1;
        // Single throws unless exactly one .save file sits under PlayGames, so each data folder
        // must hold one cloud save.
        string name = Path.GetFileName(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "PlayGames"), "*.save").Single());
        // The time comes from the callback; if it has not run by the time the method returns, -1
        // is returned.
        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(name, DataSource.ReadCacheOrNetwork,
            ConflictResolutionStrategy.UseLongestPlaytime, (status, game) => time = game.TotalTimePlayed.TotalSeconds);
        return time;
    }

    static string copyCloud(string from)
    {
        // Only the PlayGames folder is copied, so the new folder has the cloud save but no local
        // progress, like a second device.
        string to = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(to, "PlayGames"));
        foreach (string file in Directory.GetFiles(Path.Combine(from, "PlayGames")))
            File.Copy(file, Path.Combine(to, "PlayGames", Path.GetFileName(file)));
        return to;
    }

    [Fact]
    public void levelSaveLoadsOnKeyAndRestartAndFinishingErasesIt()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        resetServices();
        Play.start(1, data);
        Play.run("tap pedestal", "tap areaAim", "wait 2", "tap rotator1", "wait 2", "tap back", "wait 2",
            "tap areaCubes", "wait 2", "tap cell11", "wait 1", "tap cell10", "wait 2", "tap back", "wait 2",
            "tap areaMine", "wait 2", "tap button2", "wait 1", "key U");
        string saved = snap();
        byte[] savedPuzzles = puzzles();
        // The camera stack holds camStart then camMine, and item id 0 fills the first of six
        // inventory slots. All four quests are still open.
        Assert.EndsWith("|camStart,camMine|0,-1,-1,-1,-1,-1|mine,aim,cubes,key", saved);
        Play.run("tap button3", "wait 1", "tap back", "wait 2");
        Assert.NotEqual(saved, snap());
        Play.run("key I", "wait 1");
        Assert.Equal(saved, snap());

        // Restarting on the same folder reloads the level save, down to the puzzles' own bytes.
        Play.start(1, data);
        Assert.Equal(saved, snap());
        Assert.Equal(savedPuzzles, puzzles());
        Play.run(solveRest);
        // Finishing erases level 1's save, moves on to level 2 and unlocks the first-level
        // achievement.
        Assert.False(CameraControls.levelSaveExists(1));
        Assert.Equal(2, CameraControls.levelContainer.levelId);
        Assert.Contains("ACHIEVEMENT_ID_FIRST_LEVEL", PlayGamesPlatform.unlockedAchievements());

        // Progress outlives the run: flushed on finishing, read back by the next start's init.
        double playTime = PlayerSave.current.playTime;
        PlayerSave.current = null;
        PlayerSave.init();
        Assert.Equal(1, PlayerSave.current.levelFinished[0]);
        Assert.Equal(GameServicesState.UseGameServices, PlayerSave.current.useGameServices);
        // The play time read back must be at least 5 seconds and no more than the value held
        // before reloading.
        Assert.InRange(PlayerSave.current.playTime, 5, playTime);
    }

    [Fact]
    public void saveOfAnotherVersionOrElementCountIsRefused()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        Play.start(1, data);
        string fresh = snap();
        Play.run("tap pedestal", "tap areaMine", "wait 2", "tap button2", "wait 1", "key U");
        string file = Directory.GetFiles(data, "*LevelId1.save").Single();
        byte[] bytes = File.ReadAllBytes(file);
        // Changing the first byte makes the next start reject the file and begin from the fresh
        // state.
        bytes[0]++;
        File.WriteAllBytes(file, bytes);
        Play.start(1, data);
        Assert.Equal(fresh, snap());

        Play.run("tap pedestal", "tap areaMine", "wait 2", "tap button2", "wait 1", "pause");
        string paused = snap();
        Play.start(1, data);
        Assert.Equal(paused, snap());
        // The pause save is written with the count one short; with the count restored, the next
        // start sees a mismatch and starts fresh.
        CameraControls.elementCount--;
        Play.run("pause");
        CameraControls.elementCount++;
        Play.start(1, data);
        Assert.Equal(fresh, snap());
    }

    [Fact]
    public void cloudSaveWaitsForFirstLoadAndOnlyNewerReplacesLocal()
    {
        string first = Directory.CreateTempSubdirectory().FullName;
        resetServices();
        Play.start(1, first);
        double before = cloudTime();
        // A load still in flight: writes queue up until it ends.
        setService("canSave", false);
        setService("requestRemoteSaveSignal", false);
        PlayerSave.current.playTime = 1000;
        PlayerSave.current.levelFinished[4] = 1;
        PlayerSave.flush();
        GameConsole.frames(2);
        Assert.Equal(before, cloudTime());
        Assert.NotNull(GameServices.dataToWriteToCloud);
        // Raising the signal lets the next frame write the queued save, whose play time is 1000.
        setService("requestRemoteSaveSignal", true);
        GameConsole.frames(1);
        Assert.Equal(1000, cloudTime());

        // Another device: empty local progress takes the newer cloud save.
        resetServices();
        Play.start(1, copyCloud(first));
        Assert.Equal(1, PlayerSave.current.levelFinished[4]);

        // Local progress with more play time keeps it over the older cloud save.
        string newer = copyCloud(first);
        // The path is set before flush so the newer local save lands in the copied folder.
        Application.persistentDataPath = newer;
        PlayerSave.current.playTime = 2000;
        PlayerSave.current.levelFinished[4] = 0;
        PlayerSave.flush();
        resetServices();
        Play.start(1, newer);
        Assert.Equal(0, PlayerSave.current.levelFinished[4]);
        // Local 2000 seconds beat the cloud's 1000, so local progress stays and is written to the
        // cloud; the range allows for seconds played since.
        Assert.InRange(cloudTime(), 2000, 2010);
    }

    [Fact]
    public void servicesSignedOutElsewhereStayOffAtTheNextStart()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        resetServices();
        Play.start(1, data);
        // Signed out elsewhere: the next update turns game services off and keeps that choice.
        PlayGamesPlatform.Instance.SignOut();
        GameConsole.frames(1);
        Assert.Equal(GameServicesState.DontUseGameServices, PlayerSave.current.useGameServices);
        resetServices();
        Play.start(1, data);
        Assert.Equal(GameServicesState.DontUseGameServices, PlayerSave.current.useGameServices);
        Assert.False(Social.localUser.authenticated);
    }

    [Fact]
    public void mainMenuSignOutIsKeptInTheSaveAndSignInTurnsServicesOnAgain()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        resetServices();
        Play.start(1, data);
        SceneManager.LoadScene("MainMenu");
        Play.run("wait 1", "tap signOut");
        Assert.Equal(GameServicesState.DontUseGameServices, PlayerSave.current.useGameServices);
        resetServices();
        Play.start(1, data);
        Assert.Equal(GameServicesState.DontUseGameServices, PlayerSave.current.useGameServices);
        Assert.False(Social.localUser.authenticated);
        SceneManager.LoadScene("MainMenu");
        Play.run("wait 1", "tap signIn");
        Assert.Equal(GameServicesState.UseGameServices, PlayerSave.current.useGameServices);
        Assert.True(Social.localUser.authenticated);
    }
}
