/*
 * Checks that sounds start and stop with the actions that own them: an item pickup, an element's
 * slide and a camera move between a pair of cameras. playing scans every AudioSource in the scene
 * and counts only one that is playing, audible and has the named clip.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SoundTests
{
    /// <summary>Whether an audible source plays clip.</summary>
    static bool playing(string clip)
    {
        return Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.volume > 0.0f && s.clip.name == clip);
    }

    [Fact]
    public void takingAnItemPlaysItsPickupSound()
    {
        Play.start();
        Assert.False(playing("itemPickup"));
        Play.run("tap key");
        Assert.True(playing("itemPickup"));
    }

    [Fact]
    public void slideSoundFadesInWhileItsElementMovesAndOutAfter()
    {
        Play.start();
        Play.run("tap areaAim", "wait 2");
        Sound slide = Play.element("aim.rotator1").soundSlide;
        Assert.False(slide.isPlaying());
        Play.run("tap rotator1");
        Assert.True(slide.isPlaying());
        // Right after the tap the slide plays at 0.8; a second later, with the rotator still, its
        // volume has faded to 0.
        Assert.Equal(0.8f, slide.source.volume);
        Play.run("wait 1");
        Assert.Equal(0.0f, slide.source.volume);
    }

    [Fact]
    public void cameraPairSoundPlaysOnItsMoveEitherWayAndNotOnAnother()
    {
        Play.start();
        Sound move = LevelBase.movementSounds[0].sound;
        Play.run("tap areaMine");
        Assert.True(move.isPlaying() && move.source.volume > 0.0f);
        Play.run("wait 2");
        Assert.False(move.isPlaying());
        Play.run("tap back");
        Assert.True(move.isPlaying());
        Play.run("wait 2", "tap areaAim");
        Assert.False(move.isPlaying());
    }
}
