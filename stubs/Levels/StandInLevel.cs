// Stand-in for the level scripts (Level1 ... Level82 in CameraControls' table). The real scripts belong
// with the level scenes, which are not part of this project; every LevelN below is this one level, the
// level that the example's scene (example/LevelScene.cs) holds.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The example level. From the start camera three areas lead to three puzzles (mine, aim, cubes); the
/// key on the pedestal opens the door. With the puzzles solved and the key used the level finishes at
/// the portal camera. Statics survive scene loads, so init resets every one of them.
/// </summary>
public class StandInLevel
{
    /// <summary>Item ids: indices into LevelBase.items, itemObjects and itemAltObjects.</summary>
    public enum Items { Key }

    private static MinePuzzle mine;
    private static AimPuzzle aim;
    public static AdjacentCubesPuzzle cubes;
    private static bool keyUsed;
    /// <summary>The decal marking the mine's floor once the mine is solved (null before).</summary>
    public static GameObject mineMark;
    private static Element[] areas;
    private static Element[] areaCameras;
    private static Element key;
    private static Element door;
    private static Element portalCamera;

    private static Element register(string name)
    {
        return CameraControls.registerElement(name);
    }

    /// <summary>
    /// Registers the scene's elements (the order is the save order), builds the puzzles, fills the
    /// items and quests and pushes the start camera.
    /// </summary>
    public static void init()
    {
        keyUsed = false;
        mineMark = null;
        Element camStart = register("camStart");
        camStart.cameraType = CameraType.LookX100;
        areaCameras = new Element[] { register("camMine"), register("camAim"), register("camCubes") };
        portalCamera = register("camPortal");
        areas = new Element[] { register("areaMine"), register("areaAim"), register("areaCubes") };
        register("note1");
        register("note2");
        register("note3");
        register("jar");
        register("jar.lid");
        register("pedestal");
        key = register("key");
        door = register("door");
        // The laser hits the door; the door marks it for a recast, so the beam follows it opening.
        door.invalidateLaser = true;
        register("laser").laserMaxLength = 20.0f;

        // Mine: buttons 3 units apart, each pipe's middle 2.5 from the two buttons below it and 4.9
        // from the third; a pipe counts the selected buttons within 2.6 (+1 tolerance).
        Element[] buttons = { register("mine.button1"), register("mine.button2"), register("mine.button3") };
        Element[][] pipes = {
            new Element[] { register("mine.pipeA1"), register("mine.pipeA2") },
            new Element[] { register("mine.pipeB1"), register("mine.pipeB2") }
        };
        mine = new MinePuzzle(buttons, pipes, 2.6f);
        mine.registerSolution(new int[] { 1, 2 });

        // Aim: each rotator turns about its forward axis and starts aiming away from its capsule.
        Element[] rotators = { register("aim.rotator1"), register("aim.rotator2") };
        foreach (Element rotator in rotators)
        {
            CameraControls.setElementAxis(rotator, Vector3.forward);
        }
        aim = new AimPuzzle(rotators, new Element[] { register("aim.capsule1"), register("aim.capsule2") }, new int[] { 1, 1 });
        // Rotator 1 slides with a sound (CameraControls fades it in while it turns, out after).
        rotators[0].soundSlide = new Sound(Resources.Load<AudioClip>("rotatorSlide"), false, 1.0f, 30.0f, 0.8f);

        // Cubes: a 2x3 grid 1.5 apart (the cells are also the tap targets), three cubes, a dial each.
        Element[,] cells = new Element[2, 3];
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                cells[i, j] = register("cubes.cell" + i + j);
            }
        }
        Element[] cubeElements = { register("cubes.cube1"), register("cubes.cube2"), register("cubes.cube3") };
        Element[] dials = { register("cubes.dial1"), register("cubes.dial2"), register("cubes.dial3") };
        foreach (Element dial in dials)
        {
            CameraControls.setElementAxis(dial, Vector3.forward);
        }
        cubes = new AdjacentCubesPuzzle(cells, cells, cubeElements, dials, new int[,] { { 1, 0, 1 }, { 0, 1, 0 } });
        cubes.registerSolution(new int[] { 3 });

        LevelBase.items = new string[] { "key" };
        LevelBase.itemObjects = new Element[] { key };
        LevelBase.itemAltObjects = new Element[] { key };
        LevelBase.openQuests = new List<string> { "mine", "aim", "cubes", "key" };
        // The camera's move between the start and the mine cameras (either way) has a sound.
        LevelBase.movementSounds = new CameraPairSound[] { new CameraPairSound(camStart, areaCameras[0], new Sound(Resources.Load<AudioClip>("cameraMove"), true, 1.0f, 50.0f, 0.7f)) };
        CameraControls.pushCamera(camStart);
    }

    public static void processEvent(InteractionEventType type)
    {
        if (type == InteractionEventType.Up)
        {
            for (int i = 0; i < areas.Length; i++)
            {
                if (areas[i].focused)
                {
                    CameraControls.pushCamera(areaCameras[i]);
                }
            }
            if (key.focused)
            {
                CameraControls.takeItem(Items.Key);
            }
            int slot = CameraControls.selectedItemIndex;
            if (door.focused && slot != -1 && CameraControls.inventory[slot].itemId == (int)Items.Key)
            {
                CameraControls.removeUsedItem();
                keyUsed = true;
                LevelBase.stampNow(door);
            }
        }
        mine.process(type);
        aim.process(type);
        cubes.process(type);
        closeQuest("mine", mine.solved);
        if (mine.solved && mineMark == null)
        {
            // A 2 x 2 mark projected straight down, half over the floor's edge at x -18: it covers
            // x -19..-18, z 8.5..10.5 of the floor.
            Transform floor = GameObject.Find("mineFloor").transform;
            mineMark = GeometryDecal.spawnDecal(new Vector3(-18, 0, 9.5f), Quaternion.Euler(90, 0, 0), new Vector3(2, 1, 2), Resources.Load<Material>("PMark"), floor);
        }
        closeQuest("aim", aim.solved);
        closeQuest("cubes", cubes.solved);
        closeQuest("key", keyUsed);
        if (mine.solved && aim.solved && cubes.solved && keyUsed)
        {
            CameraControls.finishLevel(portalCamera);
        }
    }

    private static void closeQuest(string quest, bool done)
    {
        if (done && LevelBase.openQuests.Remove(quest))
        {
            Debug.Log("Quest closed: " + quest);
        }
    }

    public static void save(BinaryWriter writer)
    {
        mine.save(writer);
        aim.save(writer);
        cubes.save(writer);
        writer.Write(keyUsed);
    }

    public static void load(BinaryReader reader)
    {
        mine.load(reader);
        // A mark left by a later solve goes when the loaded mine is unsolved.
        if (!mine.solved && mineMark != null)
        {
            Object.Destroy(mineMark);
            mineMark = null;
        }
        aim.load(reader);
        cubes.load(reader);
        keyUsed = reader.ReadBoolean();
    }
}

public class Level1 : StandInLevel { }
public class Level2 : StandInLevel { }
public class Level3 : StandInLevel { }
public class Level4 : StandInLevel { }
public class Level5 : StandInLevel { }
public class Level6 : StandInLevel { }
public class Level7 : StandInLevel { }
public class Level8 : StandInLevel { }
public class Level9 : StandInLevel { }
public class Level10 : StandInLevel { }
public class Level11 : StandInLevel { }
public class Level12 : StandInLevel { }
public class Level13 : StandInLevel { }
public class Level14 : StandInLevel { }
public class Level15 : StandInLevel { }
public class Level16 : StandInLevel { }
public class Level17 : StandInLevel { }
public class Level18 : StandInLevel { }
public class Level19 : StandInLevel { }
public class Level20 : StandInLevel { }
public class Level21 : StandInLevel { }
public class Level22 : StandInLevel { }
public class Level23 : StandInLevel { }
public class Level24 : StandInLevel { }
public class Level25 : StandInLevel { }
public class Level26 : StandInLevel { }
public class Level27 : StandInLevel { }
public class Level28 : StandInLevel { }
public class Level29 : StandInLevel { }
public class Level30 : StandInLevel { }
public class Level31 : StandInLevel { }
public class Level32 : StandInLevel { }
public class Level33 : StandInLevel { }
public class Level34 : StandInLevel { }
public class Level35 : StandInLevel { }
public class Level36 : StandInLevel { }
public class Level37 : StandInLevel { }
public class Level38 : StandInLevel { }
public class Level41 : StandInLevel { }
public class Level42 : StandInLevel { }
public class Level43 : StandInLevel { }
public class Level44 : StandInLevel { }
public class Level45 : StandInLevel { }
public class Level46 : StandInLevel { }
public class Level47 : StandInLevel { }
public class Level48 : StandInLevel { }
public class Level49 : StandInLevel { }
public class Level50 : StandInLevel { }
public class Level51 : StandInLevel { }
public class Level52 : StandInLevel { }
public class Level53 : StandInLevel { }
public class Level54 : StandInLevel { }
public class Level55 : StandInLevel { }
public class Level56 : StandInLevel { }
public class Level57 : StandInLevel { }
public class Level58 : StandInLevel { }
public class Level59 : StandInLevel { }
public class Level60 : StandInLevel { }
public class Level61 : StandInLevel { }
public class Level63 : StandInLevel { }
public class Level64 : StandInLevel { }
public class Level71 : StandInLevel { }
public class Level72 : StandInLevel { }
public class Level81 : StandInLevel { }
public class Level82 : StandInLevel { }
