/*
 * Plays the example level through its scenes and the frame loop with typed tap, drag, hold and
 * wait commands. It checks the camera stack and its groups, notes, breakables, items, quests,
 * music, the laser, and the loading of the next level. The shared puzzles command list solves the
 * three areas from camStart and returns there, so other tests can reuse it to reach the door with
 * every quest done. Facts read static game state such as PlayerSave.current, CameraControls and
 * EngineLoop.loadedScenes directly after each command.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The example level played through its scenes and the frame loop with typed commands.</summary>
public class LevelFlowTests
{
    /// <summary>Solves mine, aim and cubes from camStart and comes back to it.</summary>
    internal static readonly string[] puzzles = {
        "tap areaMine", "wait 2", "tap button2", "tap button3", "wait 1", "tap back", "wait 2",
        "tap areaAim", "wait 2", "tap rotator1", "tap rotator1", "tap rotator2", "tap rotator2", "wait 2", "tap back", "wait 2",
        "tap areaCubes", "wait 2", "tap cell11", "wait 1", "tap cell01", "wait 2", "tap back", "wait 2"
    };

    /// <summary>
    /// The current camera is the last entry of the stack; an empty stack would throw here.
    /// </summary>
    private static CameraControls.EscapeCamera top()
    {
        return CameraControls.cameraStack[CameraControls.cameraStack.Count - 1];
    }

    [Fact]
    public void areasPushCamerasBackPopsToTheLockDragTurnsAndTapsStayInTheCameraGroup()
    {
        Play.start();
        Element button2 = Play.element("mine.button2");
        // Turned to its limit the start camera sees the mine, but button2 (group 2) is not in its group 1.
        Play.run("drag 360 640 700 640");
        Assert.Equal(-50.0f, top().axisX);
        Assert.NotNull(GameConsole.locate("button2"));
        Play.run("tap button2");
        Assert.Equal(0.0f, button2.target);
        // Back at camStart, the turn is reset to 0 and nothing is popped, since the stack holds
        // only camStart.
        Play.run("tap back", "wait 2");
        Assert.Equal(0.0f, top().axisX);
        Assert.Single(CameraControls.cameraStack);

        Play.run("tap areaMine", "wait 2", "tap button2");
        Assert.Equal("camMine", CameraControls.getCurrentCamera().name);
        Assert.Equal(2, CameraControls.cameraStack.Count);
        Assert.Equal(1.0f, button2.target);
        Play.run("tap back", "wait 2", "tap back", "wait 2");
        Assert.Equal("camStart", CameraControls.getCurrentCamera().name);
        Assert.Single(CameraControls.cameraStack);
    }

    [Fact]
    public void noteJarItemAndFinishLoadTheNextChapterLevelThroughAds()
    {
        // Game services started afresh (signed in), so achievements reach the service.
        typeof(GameServices).GetField("inited", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Play.start();
        Play.run("tap note1", "wait 2");
        Assert.True(InGameUI.note.gameObject.activeSelf);
        Assert.StartsWith("The lamps only light", InGameUI.note.text.text);
        Assert.Equal(1, PlayerSave.current.notesCollected[0]);
        Play.run("tap note");
        Assert.False(InGameUI.note.gameObject.activeSelf);
        // Only the third note has a footer and reports its achievement.
        Assert.Contains("achievements: none", GameConsole.state());
        Play.run("tap note3", "wait 2");
        Assert.Equal("41.7N 13.3E", InGameUI.note.footer.text);
        // notesCollected is a bit mask per level. note1 gives 1 and note3 gives 4, so both
        // together give 5.
        Assert.Equal(1 | 4, PlayerSave.current.notesCollected[0]);
        Assert.Contains("achievements: ACHIEVEMENT_ID_THIRD_NOTE", GameConsole.state());
        Play.run("tap note");

        Play.run("tap jar", "wait 1");
        Assert.False(Play.element("jar").usable);
        Assert.Equal(1, PlayerSave.current.allBreakablesOnLevel[0]);
        // A second tap on the broken jar must not touch the lid again, so the lid's stamp stays
        // the same.
        float lidStamp = Play.element("jar.lid").stamp;
        Play.run("tap jar");
        Assert.Equal(lidStamp, Play.element("jar.lid").stamp);

        // The pedestal forwards ("fw") to the key, which goes to the first slot.
        Play.run("tap pedestal");
        Assert.Equal((int)StandInLevel.Items.Key, CameraControls.inventory[0].itemId);
        Play.run(puzzles);
        Play.run("tap slot1");
        Assert.Equal(0, CameraControls.selectedItemIndex);
        int ads = Ads.Advertisement.shownCount;
        // Tap the door just after a track starts, so a soundtrack left on would still be playing after the tap.
        AudioSource track = AudioPlayer.soundtrackSource;
        // Steps up to 60 frames until the soundtrack is playing and within 0.1 s of its start.
        // This way the check after the door tap proves the tap stopped the music, rather than the
        // track simply having ended.
        for (int i = 0; i < 60 && (!track.isPlaying || track.time > 0.1f); i++) GameConsole.frames(1);
        Assert.True(track.isPlaying);
        Play.run("tap door");
        // Using the key at the door empties the selected slot and closes every open quest.
        Assert.Null(CameraControls.inventory[0]);
        Assert.Empty(LevelBase.openQuests);
        Assert.Equal(1, PlayerSave.current.levelFinished[0]);
        Assert.Equal("camPortal", CameraControls.getCurrentCamera().name);
        Assert.False(track.isPlaying);
        Assert.Contains("portalEnter", GameConsole.state());

        // One second after the door, Level1 is still loaded. By 2.5 s Level2 has replaced it with
        // GameUI kept, one ad has been shown, and music is playing again.
        Play.run("wait 1");
        Assert.Equal(new[] { "Level1", "GameUI" }, EngineLoop.loadedScenes);
        Play.run("wait 1.5");
        Assert.Equal(new[] { "Level2", "GameUI" }, EngineLoop.loadedScenes);
        Assert.Equal(2, CameraControls.levelContainer.levelId);
        Assert.Equal(ads + 1, Ads.Advertisement.shownCount);
        Assert.True(AudioPlayer.soundtrackSource.isPlaying);
    }

    [Fact]
    public void laserHitsTheClosedDoorAndRunsItsFullLengthOnceTheKeyOpensIt()
    {
        Play.start();
        Element laser = Play.element("laser");
        Assert.Same(Play.element("door"), laser.laserHit);
        Assert.True(laser.laserHitEffect.activeSelf);
        Play.run("tap pedestal", "tap slot1", "tap door", "wait 2");
        Assert.Null(laser.laserHit);
        Assert.False(laser.laserHitEffect.activeSelf);
        Vector3 scale = laser.gameObject.transform.localScale;
        // Once the open door no longer stops the beam, scale.x must match 20/100 of scale.y to
        // four decimal places. For example, a scale.y of 1 expects an x of 0.2.
        Assert.Equal(20.0f / 100.0f * scale.y, scale.x, 4);
    }

    [Fact]
    public void mainMenuToggleShowsItsPressedColourUntilTappedAgain()
    {
        Play.start();
        SceneManager.LoadScene("MainMenu");
        Play.run("wait 1", "tap toggle");
        ColorToggleExt colors = GameObject.Find("toggle").GetComponent<ColorToggleExt>();
        Assert.Equal(colors.PressedColor, colors.GetComponent<Image>().color);
        Play.run("tap toggle");
        Assert.Equal(colors.NormalColor, colors.GetComponent<Image>().color);
    }

    [Fact]
    public void sixthLevelUnpaidEndsInMainMenuWhereTheSecretHoldLoadsLevel102()
    {
        // Clears the static purchase flag explicitly, so this test's result does not depend on the
        // order in which tests run.
        Billing.Store.setPurchased(Products.fullGame, false);
        Play.start(6);
        Play.run("tap pedestal");
        Play.run(puzzles);
        Play.run("tap slot1", "tap door", "wait 3");
        // Index 5 is level 6, which an unpaid player finishes straight into MainMenu alone.
        Assert.Equal(1, PlayerSave.current.levelFinished[5]);
        Assert.Equal(new[] { "MainMenu" }, EngineLoop.loadedScenes);

        foreach (int levelId in Menu.levelMapping[2])
        {
            PlayerSave.current.levelFinished[levelId - 1] = 1;
        }
        // With every chapter level marked finished, an 8.2 s hold passes the eight-second
        // threshold and loads level 102 on its 360-degree camera.
        Play.run("hold secret 8.2", "wait 1");
        Assert.Equal(102, CameraControls.levelContainer.levelId);
        Assert.Equal("cam360", CameraControls.getCurrentCamera().name);
        Assert.Equal(CameraType.LookX360, CameraControls.getCurrentCamera().cameraType);
    }
}
