using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The CameraControls calls a level script may make that the stand-in level does not, called from the
/// test on the running level; and the rules of back, a full inventory, the unlock and the secret level.
/// </summary>
public class CameraCallTests
{
    /// <summary>
    /// World position of the object named "Main Camera"; every distance check below is measured
    /// from it.
    /// </summary>
    static Vector3 camPos => GameObject.Find("Main Camera").transform.position;
    static float from(string name) => Vector3.Distance(camPos, Play.element(name).gameObject.transform.position);
    static string top => CameraControls.getCurrentCamera().name;
    /// <summary>
    /// Names of renderers whose shared material is named PFakeFocus. They are sorted ordinally, so
    /// uppercase "Sphere" comes before "door(Clone)". Duplicate names are kept, which is why
    /// "Sphere" appears three times in the expected list.
    /// </summary>
    static string[] marked() => Object.FindObjectsOfType<Renderer>().Where(r => r.sharedMaterial != null && r.sharedMaterial.name == "PFakeFocus")
        .Select(r => r.gameObject.name).OrderBy(n => n, System.StringComparer.Ordinal).ToArray();

    [Fact]
    public void actionCameraGoesToItsTargetAndBackAfterItsDuration()
    {
        Play.start();
        GameConsole.wait(3);
        CameraControls.showActionCamera(Play.element("camAim"), 1.0f);
        // Elapsed times are 0.2 s, then 1.5 s, then 2.3 s. At 1.5 s, past the 1 s duration, the
        // camera is still on the target. By 2.3 s it is back at camStart with the frame hidden.
        GameConsole.wait(0.2f);
        Assert.True(from("camAim") < 0.01f);
        Assert.True(InGameUI.actionCameraFrame.activeSelf);
        GameConsole.wait(1.3f);
        Assert.True(from("camAim") < 0.01f);
        GameConsole.wait(0.8f);
        Assert.True(from("camStart") < 0.05f);
        Assert.False(InGameUI.actionCameraFrame.activeSelf);
        Assert.Equal("camStart", top);
        // The action camera leaves no entry of its own on the stack.
        Assert.Single(CameraControls.cameraStack);
    }

    [Fact]
    public void replaceCameraTakesTheTopCamerasPlace()
    {
        Play.start();
        Play.run("tap areaMine", "wait 2");
        CameraControls.replaceCamera(Play.element("camAim"));
        GameConsole.wait(2);
        // The stack still has two entries because camAim replaced camMine instead of being pushed,
        // so a single back returns to camStart.
        Assert.Equal(2, CameraControls.cameraStack.Count);
        Assert.True(from("camAim") < 0.05f);
        Play.run("tap back", "wait 2");
        Assert.Equal("camStart", top);
        Assert.True(from("camStart") < 0.05f);
    }

    [Fact]
    public void shakeCameraJittersUntilStoppedOrOver()
    {
        Play.start();
        GameConsole.wait(3);
        Vector3 rest = camPos;
        CameraControls.shakeCamera(5.0f);
        // Records the distance from rest over five single frames. All offsets must stay within
        // 0.51, and at least one must exceed 0.02, so the shake both moves the camera and stays
        // bounded.
        float[] offsets = Enumerable.Range(0, 5).Select(i => { GameConsole.frames(1); return Vector3.Distance(camPos, rest); }).ToArray();
        Assert.All(offsets, d => Assert.True(d <= 0.51f));
        Assert.True(offsets.Max() > 0.02f);
        CameraControls.stopShake();
        GameConsole.frames(1);
        Assert.True(Vector3.Distance(camPos, rest) < 0.01f);
        // A 0.5 shake must end by itself within one second of waiting, without stopShake.
        CameraControls.shakeCamera(0.5f);
        GameConsole.wait(1);
        Assert.True(Vector3.Distance(camPos, rest) < 0.01f);
    }

    [Fact]
    public void fakeFocusMarksTheCameraGroupUntilDeleted()
    {
        Play.start();
        CameraControls.FakeFocusAllObjects();
        GameConsole.frames(1);
        Assert.Equal(new[] { "Sphere", "Sphere", "Sphere", "door(Clone)", "jar(Clone)", "key(Clone)", "note1(Clone)", "note2(Clone)", "note3(Clone)", "pedestal(Clone)" }, marked());
        Play.run("tap areaMine", "wait 2");
        CameraControls.FakeFocusAllObjects();
        GameConsole.frames(1);
        // The marks from camStart's group are gone, and only the seven button and pipe objects of
        // the mine camera's group are marked.
        Assert.Equal(7, marked().Length);
        Assert.All(marked(), n => Assert.Matches("^(button|pipe)", n));
        CameraControls.DeleteFakeFocusedObjects();
        GameConsole.frames(1);
        Assert.Empty(marked());
    }

    [Fact]
    public void backNeverPopsBelowTheStackLock()
    {
        Play.start();
        Play.run("tap areaMine", "wait 2");
        // The lock is taken with camStart and camMine on the stack. Neither back taps nor
        // popCamera may go below those two entries until the lock is released.
        CameraControls.limitCameraStackFromHere();
        CameraControls.pushCamera(Play.element("camAim"));
        Play.run("wait 2", "tap back", "wait 2");
        Assert.Equal("camMine", top);
        Play.run("tap back", "wait 2");
        CameraControls.popCamera();
        GameConsole.wait(2);
        Assert.Equal("camMine", top);
        Assert.Equal(2, CameraControls.cameraStack.Count);
        CameraControls.unlockCameraStackLimit();
        Play.run("tap back", "wait 2");
        Assert.Equal("camStart", top);
    }

    [Fact]
    public void fullInventoryShakesAndRefusesTheItem()
    {
        Play.start();
        // Fills the inventory with six keys. The seventh take then fails and leaves the scene key
        // visible.
        for (int i = 0; i < 6; i++)
        {
            Assert.True(CameraControls.takeItem(StandInLevel.Items.Key, false));
        }
        Assert.False(CameraControls.takeItem(StandInLevel.Items.Key));
        Assert.True(Play.element("key").visible);
        GameConsole.wait(0.3f);
        // About 0.3 s after the refused take, every slot's parent is scaled above 1.1. By 1.3 s
        // all of them are back to exactly one.
        Assert.All(CameraControls.inventory, item => Assert.True(item.gameObject.transform.parent.localScale.x > 1.1f));
        GameConsole.wait(1);
        Assert.All(CameraControls.inventory, item => Assert.Equal(Vector3.one, item.gameObject.transform.parent.localScale));
    }

    [Fact]
    public void paidPlayerGoesFromTheSixthChapterLevelToTheSeventhThroughAds()
    {
        // LevelFlowTests covers the unpaid player, who ends in MainMenu.
        Billing.Store.setPurchased(Products.fullGame, true);
        // The purchase flag is static and tests run one after another, so the flag is cleared even
        // when an assertion fails.
        try
        {
            Play.start(6);
            // The ad count before finishing, so exactly one more ad must be shown on the way to
            // Level7.
            int ads = Ads.Advertisement.shownCount;
            Play.run("tap pedestal");
            Play.run(LevelFlowTests.puzzles);
            Play.run("tap slot1", "tap door", "wait 3");
            Assert.Equal(new[] { "Level7", "GameUI" }, EngineLoop.loadedScenes);
            Assert.Equal(ads + 1, Ads.Advertisement.shownCount);
        }
        finally
        {
            Billing.Store.setPurchased(Products.fullGame, false);
        }
    }

    [Fact]
    public void secretLevelNeedsASolvedGameAndAnEightSecondHold()
    {
        Play.start();
        SceneManager.LoadScene("MainMenu");
        // With the chapter unsolved, even a nine-second hold does not load level 102.
        Play.run("wait 1", "hold secret 9", "wait 1");
        Assert.DoesNotContain("Level102", EngineLoop.loadedScenes);
        // Level ids are 1-based, so level id n is stored at levelFinished[n - 1].
        foreach (int id in Menu.levelMapping[2])
        {
            PlayerSave.current.levelFinished[id - 1] = 1;
        }
        // LevelFlowTests holds it past eight seconds and level 102 loads.
        Play.run("hold secret 7.5", "wait 1");
        Assert.DoesNotContain("Level102", EngineLoop.loadedScenes);
    }
}
