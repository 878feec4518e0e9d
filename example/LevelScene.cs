using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds the level scenes in code, standing in for their scene files: "Level" + id for every id with
/// level code (each holds the stand-in level of stubs/Levels) and "Level102", the secret level. The
/// level data (names, groups, tags, keyframes) matches what the level scripts register.
/// Groups: 1 start view, 2 mine, 3 aim, 4 cubes, 5 portal; a camera's taps reach its own group only.
/// Camera elements look along their -X axis (CameraControls turns them by Euler(0, -90, 0)).
/// </summary>
public static class LevelScene
{
    /// <summary>Level ids with code in CameraControls' table.</summary>
    public static readonly int[] levelIds = codeIds();

    /// <summary>Set by --record / --playback: the next level scene built gets a TestRecorder (that one only).</summary>
    public static bool addRecorder = false;

    private static GameObject root;
    private static List<Instance> instances;

    public static void register()
    {
        foreach (int id in levelIds)
        {
            int levelId = id;
            EngineLoop.registerScene("Level" + levelId, () => buildLevel(levelId));
        }
        EngineLoop.registerScene("Level102", buildSecretLevel);
    }

    private static int[] codeIds()
    {
        List<int> ids = new List<int>();
        for (int id = 1; id <= 82; id++)
        {
            if (id <= 38 || (id >= 41 && id <= 61) || id == 63 || id == 64 || id == 71 || id == 72 || id >= 81)
            {
                ids.Add(id);
            }
        }
        return ids.ToArray();
    }

    private static void buildLevel(int levelId)
    {
        begin();
        if (addRecorder)
        {
            addRecorder = false;
            new GameObject("TestRecorder").AddComponent<TestRecorder>();
        }
        camera("camStart", 1, new Vector3(0, 1.6f, -8));
        camera("camMine", 2, new Vector3(-20, 1.6f, 1));
        camera("camAim", 3, new Vector3(0, 1.6f, 32));
        camera("camCubes", 4, new Vector3(20, 1.6f, 2));
        camera("camPortal", 5, new Vector3(0, 1.6f, -2));
        area("areaMine", new Vector3(-2.5f, 1.6f, 0));
        area("areaAim", new Vector3(0, 3.6f, 0));
        area("areaCubes", new Vector3(2.5f, 1.6f, 0));
        solid("note1", 1, new Vector3(0, 0.6f, -4), new Vector3(0.5f, 0.35f, 0.02f), "PNote");
        // Notes 2 and 3 up left and right of the door, clear of the areas, the jar's flying lid and the UI.
        solid("note2", 1, new Vector3(-0.9f, 2, -4), new Vector3(0.5f, 0.35f, 0.02f), "PNote");
        solid("note3", 1, new Vector3(0.9f, 2, -4), new Vector3(0.5f, 0.35f, 0.02f), "PNote");
        solid("jar", 1, new Vector3(1.2f, 0.4f, -3), new Vector3(0.6f, 0.8f, 0.6f), "PJar").tags = new Tag[] { new Tag { name = "break" } };
        keyframes(solid("jar.lid", 0, new Vector3(0, 0.6f, 0), new Vector3(1.1f, 0.25f, 1.1f), "PJar"), new Vector3(0, 3, 0), Quaternion.Euler(0, 0, 70));
        solid("pedestal", 1, new Vector3(-1.2f, 0.3f, -3), new Vector3(0.6f, 0.6f, 0.6f), "PStone").tags = new Tag[] { new Tag { name = "fw", properties = new string[] { "key" } } };
        solid("key", 1, new Vector3(-1.2f, 0.75f, -3), new Vector3(0.4f, 0.15f, 0.15f), "PKey");
        keyframes(solid("door", 1, new Vector3(0, 1.3f, 0), new Vector3(1.2f, 2, 0.2f), "PDoor"), new Vector3(0, 2.2f, 0), Quaternion.identity);
        // The laser points along +X at the door (Area colliders are not in its way).
        solid("laser", 0, new Vector3(-7, 1.6f, 0), new Vector3(1, 0.05f, 0.05f), "PLaser");
        if (levelId < 20)
        {
            solid("water", -1, new Vector3(0, -0.1f, 0), new Vector3(60, 0.1f, 60), "PWater");
        }

        // Mine, seen from 9 units: buttons 3 apart, pipe A over buttons 1-2, pipe B over buttons 2-3.
        node("mine", new Vector3(-20, 1.6f, 10));
        for (int i = 0; i < 3; i++)
        {
            keyframes(solid("mine.button" + (i + 1), 2, new Vector3(i * 3 - 3, -1, 0), new Vector3(0.8f, 0.8f, 0.4f), "PButton"), new Vector3(0, 0, 0.2f), Quaternion.identity);
        }
        solid("mine.pipeA1", 2, new Vector3(-2, 1, 0), new Vector3(0.9f, 0.3f, 0.3f), "PPipe");
        solid("mine.pipeA2", 2, new Vector3(-1, 1, 0), new Vector3(0.9f, 0.3f, 0.3f), "PPipe");
        solid("mine.pipeB1", 2, new Vector3(1, 1, 0), new Vector3(0.9f, 0.3f, 0.3f), "PPipe");
        solid("mine.pipeB2", 2, new Vector3(2, 1, 0), new Vector3(0.9f, 0.3f, 0.3f), "PPipe");
        // The mine's floor, a DecalTarget 4 x 4 at ground level (x -22..-18, z 8..12), wound clockwise
        // seen from above as GeometryDecal needs; the level marks it once the mine is solved.
        GameObject floor = place(new GameObject(), "mineFloor", new Vector3(-20, 0, 10), Quaternion.identity, Vector3.one);
        Mesh floorMesh = new Mesh();
        floorMesh.vertices = new[] { new Vector3(-2, 0, -2), new Vector3(-2, 0, 2), new Vector3(2, 0, 2), new Vector3(2, 0, -2) };
        floorMesh.normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
        floorMesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        floor.AddComponent<MeshFilter>().sharedMesh = floorMesh;
        floor.AddComponent<BoxCollider>().size = new Vector3(4, 0.1f, 4);
        floor.AddComponent<DecalTarget>();
        floor.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("PFloor");

        // Aim, seen from 8 units: rotator 1 aims down (its -X), rotator 2 up; capsule 1 is above
        // rotator 1, capsule 2 below rotator 2, so each rotator needs half a turn.
        node("aim", new Vector3(0, 1.6f, 40));
        solid("aim.rotator1", 3, new Vector3(-1.5f, 0, 0), new Vector3(1.2f, 0.3f, 0.3f), "PRotator", Quaternion.Euler(0, 0, 90));
        solid("aim.rotator2", 3, new Vector3(1.5f, 0, 0), new Vector3(1.2f, 0.3f, 0.3f), "PRotator", Quaternion.Euler(0, 0, -90));
        solid("aim.capsule1", 3, new Vector3(-1.5f, 2.5f, 0), new Vector3(0.6f, 0.6f, 0.6f), "PCapsule");
        solid("aim.capsule2", 3, new Vector3(1.5f, -2.5f, 0), new Vector3(0.6f, 0.6f, 0.6f), "PCapsule");

        // Cubes, seen from 8 units: cells 1.5 apart whose colliders (1.4) are hit before a seated cube
        // (0.8); a lifted cube comes 2 units towards the camera (the cell's -forward).
        node("cubes", new Vector3(20, 1.6f, 10));
        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                solid("cubes.cell" + i + j, 4, cell(i, j), new Vector3(1.4f, 1.4f, 1.4f), "PCell");
            }
        }
        solid("cubes.cube1", 4, cell(0, 0), new Vector3(0.8f, 0.8f, 0.8f), "PCube");
        solid("cubes.cube2", 4, cell(0, 2), new Vector3(0.8f, 0.8f, 0.8f), "PCube");
        solid("cubes.cube3", 4, cell(1, 1), new Vector3(0.8f, 0.8f, 0.8f), "PCube");
        for (int i = 0; i < 3; i++)
        {
            solid("cubes.dial" + (i + 1), 4, new Vector3(i * 1.5f - 1.5f, 2.3f, 0), new Vector3(0.2f, 0.6f, 0.1f), "PDial");
        }
        end(levelId);
    }

    private static Vector3 cell(int row, int column)
    {
        return new Vector3((column - 1) * 1.5f, (0.5f - row) * 1.5f, 0);
    }

    /// <summary>The secret level: a 360-degree camera (LevelBase102.autoCamera) and a monolith.</summary>
    private static void buildSecretLevel()
    {
        begin();
        camera("cam360", 1, new Vector3(0, 1.6f, 0));
        solid("monolith", 1, new Vector3(0, 2, 6), new Vector3(1, 4, 0.3f), "PStone");
        end(102);
    }

    /// <summary>Starts a level: the root tagged "Level" and the main camera with CameraControls.</summary>
    private static void begin()
    {
        root = new GameObject("level");
        root.tag = "Level";
        instances = new List<Instance>();

        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();
        CameraControls controls = cameraObject.AddComponent<CameraControls>();
        GameObject screenQuad = child("ScreenQuad", cameraObject);
        screenQuad.transform.localPosition = new Vector3(0, 0, 1);
        screenQuad.layer = LayerMask.NameToLayer("ScreenQuad");
        screenQuad.AddComponent<BoxCollider>().size = new Vector3(4, 4, 0.01f);
        controls.screenQuadConnector = screenQuad;
        controls.itemCameraConnector = child("ItemCamera", cameraObject);
        controls.itemCameraConnector.AddComponent<Camera>();
        controls.itemsGameConnector = child("ItemsGame", cameraObject);
        controls.itemsWalkthroughConnector = child("ItemsWalkthrough", cameraObject);
        controls.inventorySlotsConnector = new GameObject[6];
        controls.inventorySlotsConnectorWalkthrough = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            controls.inventorySlotsConnector[i] = child("ItemSlot" + (i + 1), controls.itemsGameConnector);
            controls.inventorySlotsConnectorWalkthrough[i] = child("WalkthroughItemSlot" + (i + 1), controls.itemsWalkthroughConnector);
        }
        // A serialized private field in the engine's scene file; set the same way here.
        typeof(CameraControls).GetField("fakeFocusMaterialRef", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(controls, Resources.Load<Material>("PFakeFocus"));
    }

    private static void end(int levelId)
    {
        LevelContainer container = root.AddComponent<LevelContainer>();
        container.levelId = levelId;
        container.levelData = new LevelData { instances = instances.ToArray() };
    }

    private static GameObject child(string name, GameObject parent)
    {
        GameObject result = new GameObject(name);
        result.transform.SetParent(parent.transform, false);
        return result;
    }

    /// <summary>Places go at path ("parent.child" under the level root) with a local pose.</summary>
    private static GameObject place(GameObject go, string path, Vector3 position, Quaternion rotation, Vector3 scale)
    {
        int dot = path.LastIndexOf('.');
        go.name = path.Substring(dot + 1);
        go.transform.SetParent(dot < 0 ? root.transform : find(path.Substring(0, dot)), false);
        go.transform.localPosition = position;
        go.transform.localRotation = rotation;
        go.transform.localScale = scale;
        return go;
    }

    private static Transform find(string path)
    {
        Transform result = root.transform;
        foreach (string part in path.Split('.'))
        {
            result = result.Find(part);
        }
        return result;
    }

    private static void node(string path, Vector3 position)
    {
        place(new GameObject(), path, position, Quaternion.identity, Vector3.one);
    }

    /// <summary>The level data instance of path with one group (none for 0).</summary>
    private static Instance instance(string path, int group)
    {
        int dot = path.LastIndexOf('.');
        Instance result = new Instance();
        result.identifier = path.Substring(dot + 1);
        result.parent = dot < 0 ? string.Empty : path.Substring(0, dot);
        result.groups = group == 0 ? new int[0] : new int[] { group };
        instances.Add(result);
        return result;
    }

    /// <summary>A camera element at position looking along +Z.</summary>
    private static void camera(string path, int group, Vector3 position)
    {
        place(new GameObject(), path, position, Quaternion.LookRotation(Vector3.forward) * Quaternion.Euler(0, 90, 0), Vector3.one);
        instance(path, group);
    }

    /// <summary>An invisible tap area (layer Area) of 1.5 units.</summary>
    private static void area(string path, Vector3 position)
    {
        GameObject go = place(new GameObject(), path, position, Quaternion.identity, new Vector3(1.5f, 1.5f, 1.5f));
        go.layer = LayerMask.NameToLayer("Area");
        go.AddComponent<BoxCollider>();
        instance(path, 1);
    }

    /// <summary>A box with a collider and a material ("_Highlight" 0); group -1 adds no instance.</summary>
    private static Instance solid(string path, int group, Vector3 position, Vector3 scale, string material, Quaternion? rotation = null)
    {
        GameObject go = place(GameObject.CreatePrimitive(PrimitiveType.Cube), path, position, rotation ?? Quaternion.identity, scale);
        Material shared = Resources.Load<Material>(material);
        shared.SetFloat("_Highlight", 0.0f);
        go.GetComponent<MeshRenderer>().sharedMaterial = shared;
        return group == -1 ? null : instance(path, group);
    }

    /// <summary>Two keyframes: the object's pose, then moved by offset and turned by turn.</summary>
    private static void keyframes(Instance target, Vector3 offset, Quaternion turn)
    {
        Transform t = find(target.parent == string.Empty ? target.identifier : target.parent + "." + target.identifier);
        target.frames = new ObjectFrame[] {
            new ObjectFrame { position = t.localPosition, rotation = t.localRotation, scale = t.localScale },
            new ObjectFrame { position = t.localPosition + offset, rotation = t.localRotation * turn, scale = t.localScale }
        };
    }
}
