/*
 * Drives the help walkthrough, the timed hint glow, session recording and playback, and the note
 * overlay's fade through the frame loop. pointer reads the walkthrough's on-screen pointer, and
 * near accepts positions within 2 units of each other, so the checks hold to a few pixels rather
 * than exactly.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WalkthroughTests
{
    static Vector3 pointer() => InGameUI.pointer.GetComponent<RectTransform>().position;

    static void near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 2, expected + " vs " + actual);

    [Fact]
    public void helpPlaysTheFirstOpenQuestsWalkthroughWhileInputWaits()
    {
        Play.start();
        Play.run("tap help");
        Assert.True(WalkthroughSystem.isPlaying());
        near(GameConsole.locate("areaMine").Value, pointer());
        // While the walkthrough plays, the tap leaves the camera stack alone, yet the walkthrough
        // itself moves the main camera to camMine and points at button2.
        Play.run("tap areaMine", "wait 2.5");
        Assert.Equal("camStart", CameraControls.getCurrentCamera().name);
        Transform main = GameObject.Find("Main Camera").transform;
        near(GameObject.Find("camMine").transform.position, main.position);
        Vector3 before = pointer();
        Assert.InRange(before.x, 0, Screen.width);
        Assert.InRange(before.y, 0, Screen.height);
        near(GameConsole.locate("button2").Value, before);
        Play.run("wait 1");
        Assert.NotEqual(before, pointer());
        Play.run("wait 2");
        Assert.False(WalkthroughSystem.isPlaying());
        near(GameObject.Find("camStart").transform.position, main.position);
        // With mine removed, help plays the next open quest's walkthrough, pointing at areaAim;
        // once it ends, taps move the camera again.
        LevelBase.openQuests.Remove("mine");
        Play.run("tap help");
        near(GameConsole.locate("areaAim").Value, pointer());
        Play.run("wait 7", "tap areaMine", "wait 2");
        Assert.Equal("camMine", CameraControls.getCurrentCamera().name);
    }

    [Fact]
    public void withoutAnOpenQuestOrItsFileHelpPlaysNothing()
    {
        Play.start();
        LevelBase.openQuests = new System.Collections.Generic.List<string> { "noSuchQuest" };
        // A quest with no walkthrough file plays nothing and comes back as the result; with no
        // open quests, the help button hides and the empty string comes back.
        Assert.Equal("noSuchQuest", CameraControls.playWalkthrough());
        Assert.False(WalkthroughSystem.isPlaying());
        LevelBase.openQuests.Clear();
        Play.run("wait 0.1");
        Assert.False(InGameUI.helpButton.activeSelf);
        Assert.Equal(string.Empty, CameraControls.playWalkthrough());
        Assert.False(WalkthroughSystem.isPlaying());
    }

    [Fact]
    public void hintGlowShowsFrom60To90SecondsAfterTheLastPickupForUnpaidPlayersWithQuests()
    {
        Play.start();
        InGameUI.helpClicked = 0;
        // Pickup at 30 s: the glow is still off 59 s later and shows by 61 s.
        Play.run("wait 30", "tap pedestal", "wait 59");
        Assert.False(InGameUI.hintGlow.activeSelf);
        Play.run("wait 2");
        Assert.True(InGameUI.hintGlow.activeSelf);
        Assert.True(InGameUI.hintForHints.gameObject.activeSelf);
        // Unlocking the game or emptying the quest list hides the glow within a tenth of a second.
        // Restoring the quests shows it again until about 90 s after the pickup.
        PlayerSave.current.gameUnlocked = true;
        Play.run("wait 0.1");
        Assert.False(InGameUI.hintGlow.activeSelf);
        PlayerSave.current.gameUnlocked = false;
        var quests = LevelBase.openQuests;
        LevelBase.openQuests = new System.Collections.Generic.List<string>();
        Play.run("wait 0.1");
        Assert.False(InGameUI.hintGlow.activeSelf);
        LevelBase.openQuests = quests;
        Play.run("wait 0.1");
        Assert.True(InGameUI.hintGlow.activeSelf);
        Play.run("wait 29");
        Assert.False(InGameUI.hintGlow.activeSelf);
        // A level loaded after the clock has run past 60 s shows the glow from its own level time.
        GameConsole.start(2);
        Play.run("wait 62");
        Assert.True(InGameUI.hintGlow.activeSelf);
        // An alpha above 0 means the glow is actually drawn, not only active.
        Assert.True(InGameUI.hintGlow.GetComponent<Image>().color.a > 0.0f);
    }

    [Fact]
    public void aRecordedSessionPlayedBackSolvesTheSamePuzzle()
    {
        string file = Path.GetTempFileName();
        try
        {
            // The first run records its taps to a temp file; the second replays them, and after 20
            // s playback must have ended with the same result.
            TestRecorder.recordFile = file;
            LevelScene.addRecorder = true;
            Play.start();
            Play.run("tap note1", "wait 2", "tap note", "tap areaMine", "wait 2", "tap button2", "tap button3", "wait 1", "tap back", "wait 2");
            Assert.DoesNotContain("mine", LevelBase.openQuests);
            TestRecorder.recordFile = null;
            TestRecorder.isRecording = false;
            TestRecorder.playbackFile = file;
            LevelScene.addRecorder = true;
            Play.start();
            Assert.Contains("mine", LevelBase.openQuests);
            Play.run("wait 20");
            Assert.False(TestRecorder.isPlayback);
            Assert.DoesNotContain("mine", LevelBase.openQuests);
            Assert.Equal("camStart", CameraControls.getCurrentCamera().name);
            Assert.False(InGameUI.note.gameObject.activeSelf);
        }
        finally
        {
            // Static recorder state is cleared even when an assert fails, so later tests start
            // with neither recording nor playback.
            TestRecorder.recordFile = TestRecorder.playbackFile = null;
            TestRecorder.isRecording = TestRecorder.isPlayback = false;
            TestRecorder.instance = null;
        }
    }

    [Fact]
    public void noteBackgroundFadesInOnEachOpenUnlessOverridden()
    {
        Play.start();
        Image background = InGameUI.noteOverlayBackground.GetComponent<Image>();
        for (int open = 0; open < 3; open++)
        {
            // Only the second open skips the fade, so its alpha is 0.8 at once. The others start
            // at 0, reach 0.1 to 0.3 after one frame and 0.8 after a second.
            FadeInBackground.overrideDisableNextTransition = open == 1;
            InGameUI.noteOpen();
            Assert.Equal(open == 1 ? 0.8f : 0.0f, background.color.a, 3);
            GameConsole.frames(1);
            Assert.InRange(background.color.a, open == 1 ? 0.8f : 0.1f, open == 1 ? 0.8f : 0.3f);
            Play.run("wait 1");
            Assert.Equal(0.8f, background.color.a, 3);
            Play.run("tap note");
            Assert.False(InGameUI.note.gameObject.activeSelf);
        }
        // The override covers a single open and is cleared by it.
        Assert.False(FadeInBackground.overrideDisableNextTransition);
    }
}
