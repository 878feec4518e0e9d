/*
 * Plays the example level's puzzles through typed taps and waits, and a few tests set element
 * values or build a MinePuzzle directly. A quest counts as solved once it leaves
 * LevelBase.openQuests. So a solving sequence asserts open(...) is false, and a wrong one asserts
 * it is still true. Each test calls Play.start first, so every test begins with a reset loop and a
 * fresh data folder.
 */
using UnityEngine;
using Xunit;

/// <summary>The example level's three puzzles, played through the frame loop, and the rules they rest on.</summary>
public class PuzzleTests
{
    private static bool open(string quest)
    {
        return LevelBase.openQuests.Contains(quest);
    }

    /// <summary>True when the cube sits in the cell (the puzzle drops a cube within 0.1 of it).</summary>
    private static bool seated(string cube, string cell)
    {
        return Vector3.Distance(Play.element(cube).gameObject.transform.position, Play.element(cell).gameObject.transform.position) < 0.15f;
    }

    [Fact]
    public void mineIsSolvedByTheReadmeTapsNotByAWrongButton()
    {
        Play.start();
        // A single tap on button1 leaves the mine quest open; only the later three-button sequence
        // closes it.
        Play.run("tap areaMine", "wait 2", "tap button1", "wait 1");
        Assert.True(open("mine"));
        Play.run("tap button1", "tap button2", "tap button3", "wait 1");
        Assert.False(open("mine"));
    }

    [Fact]
    public void aimIsSolvedByTheReadmeTaps()
    {
        Play.start();
        Play.run("tap areaAim", "wait 2", "tap rotator1", "tap rotator1", "tap rotator2", "tap rotator2", "wait 2");
        Assert.False(open("aim"));
    }

    [Fact]
    public void cubesAreSolvedByTheReadmeTapsNotByADropOnAnOccupiedCell()
    {
        Play.start();
        // The drop on cell00 leaves the quest open; the later drop on cell01 solves it, and cube3
        // ends up seated there.
        Play.run("tap areaCubes", "wait 2", "tap cell11", "wait 1", "tap cell00", "wait 2");
        Assert.True(open("cubes"));
        Play.run("tap cell01", "wait 2");
        Assert.False(open("cubes"));
        Assert.True(seated("cubes.cube3", "cubes.cell01"));
    }

    [Fact]
    public void minePipeWithMoreAdjacentButtonsThanLightsShowsOff()
    {
        Play.start();
        Element[] buttons = { Play.element("mine.button1"), Play.element("mine.button2"), Play.element("mine.button3") };
        Element[] pipe = { Play.element("mine.pipeA1"), Play.element("mine.pipeA2") };
        // Built by hand so that three buttons touch a pipe with only two lights; a press is
        // mimicked by focusing a button and sending an Up event.
        MinePuzzle puzzle = new MinePuzzle(buttons, new[] { pipe }, 10.0f);
        foreach (Element button in buttons)
        {
            button.focused = true;
            puzzle.process(InteractionEventType.Up);
            button.focused = false;
            GameConsole.wait(1);
            if (button != buttons[2])
            {
                // After the first and second presses the first light reads 1; the third press
                // turns every light off.
                Assert.Equal(1.0f, pipe[0].current);
            }
        }
        Assert.All(pipe, light => Assert.Equal(0.0f, light.current));
    }

    [Fact]
    public void rotatorCountsOnlyWithinTheAimCosine()
    {
        Play.start();
        Element rotator = Play.element("aim.rotator1"), capsule = Play.element("aim.capsule1");
        // current is a fraction of a full turn, so 10/360 sets the rotator 10 degrees past the
        // half turn, which does not count, while 8 degrees below it does; the cut-off lies between
        // the two.
        rotator.current = 0.5f + 10.0f / 360.0f;
        GameConsole.wait(1.5f);
        Assert.Equal(0.0f, capsule.current);
        rotator.current = 0.5f - 8.0f / 360.0f;
        GameConsole.wait(1.5f);
        Assert.Equal(1.0f, capsule.commited);
    }

    [Fact]
    public void cubeDroppedBackIntoItsSlotKeepsTheSlotOccupied()
    {
        Play.start();
        Play.run("tap areaCubes", "wait 2", "tap cell11", "wait 1", "tap cube3", "wait 2", "tap cell00", "wait 1", "tap cell11", "wait 3");
        Assert.True(seated("cubes.cube3", "cubes.cell11"));
        Assert.False(seated("cubes.cube1", "cubes.cell11"));
    }

    [Fact]
    public void cubesSolvedOnlyWhenEveryGroupSizeAndEverySolutionMatch()
    {
        Play.start();
        // cube3 next to cube1: groups of 2, 1 and 2 against the level's solution { 3 }.
        Play.run("tap areaCubes", "wait 2", "tap cell11", "wait 1", "tap cell10", "wait 2");
        Assert.True(open("cubes"));
        // Groups 2, 1, 2 fail against { 2 } because the group of 1 has no match, and against { 1,
        // 2, 3 } because no group has 3 cubes. { 1, 2 } matches both ways and closes the quest.
        // The half-second wait lets the frame loop re-check.
        foreach (int[] unmet in new[] { new[] { 2 }, new[] { 1, 2, 3 } })
        {
            StandInLevel.cubes.registerSolution(unmet);
            GameConsole.wait(0.5f);
            Assert.True(open("cubes"));
        }
        StandInLevel.cubes.registerSolution(new[] { 1, 2 });
        GameConsole.wait(0.5f);
        Assert.False(open("cubes"));
    }
}
