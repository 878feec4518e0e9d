/*
 * Runs a level from the main camera. It registers scene objects as elements in a shared static
 * array, turns pointer input into interaction events for the level's delegates, and moves the
 * camera along a stack of camera points with via paths. It also keeps a six-slot inventory of item
 * clones, handles note pickups, and writes and reads a binary save file for each level. Awake
 * resets the static state, Start runs the level's init delegate, LateUpdate restores a save once,
 * and Update does the per-frame work. pushCamera, popCamera and showActionCamera only queue
 * requests, which Update applies when no transition is running.
 */
using UnityEngine;
using System.IO;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.UI;

public class CameraControls : MonoBehaviour
{

    /// <summary>
    /// Start resets this to FlyIn. Update reads it on the opening camera push: FlyIn places the
    /// camera 30 units behind the first camera point and flies in, while Spin180 starts at the
    /// point turned half around and holds for a moment before turning.
    /// </summary>
    public static FirstCameraMode firstCameraMode = FirstCameraMode.FlyIn;
    
    // ------------------------------------------------------ INVENTORY SHENANIGANS
    public GameObject[] inventorySlotsConnector;
    /// <summary>
    /// One anchor per inventory slot, indexed like inventory. Update moves each anchor onto the
    /// screen quad behind its UI slot, and setupItemFromSceneItem parents item clones under the
    /// anchor with the same index, so it needs at least as many entries as inventory.
    /// </summary>
    private static GameObject[] inventorySlotPositions = null;

    public GameObject[] inventorySlotsConnectorWalkthrough;
    /// <summary>
    /// Walkthrough twins of the slot anchors. Update moves them to the same points, and
    /// syncWalkthroughItems fills them with clones.
    /// </summary>
    private static GameObject[] inventorySlotPositionsWalkthrough = null;

    public GameObject screenQuadConnector;
    /// <summary>
    /// Collider on the ScreenQuad layer. Pointer rays hit it to give the drag coordinates and the
    /// point a dragged item follows, and a picked-up note flies to its position.
    /// </summary>
    private static GameObject screenQuad = null;

    public GameObject itemsGameConnector;
    /// <summary>
    /// Root of the in-game item display. Update hides it during a walkthrough or while a note is
    /// shown.
    /// </summary>
    private static GameObject itemsGame = null;

    public GameObject itemsWalkthroughConnector;
    /// <summary>
    /// Root of the walkthrough item display. Update keeps it active only while a walkthrough plays.
    /// </summary>
    private static GameObject itemsWalkthrough = null;

    public GameObject itemCameraConnector;
    /// <summary>
    /// Camera that renders items and notes. takeNote reparents notes under it, Update keeps its
    /// field of view equal to the main camera's, and it is switched off during action shots and
    /// menus.
    /// </summary>
    private static GameObject itemCamera = null;
    
    /// <summary>
    /// Awake creates six slots. A null entry is an empty slot, and takeItem fills the first null
    /// entry it finds.
    /// </summary>
    public static Item[] inventory = null;
    /// <summary>
    /// -1 when nothing is dragged. A press on an occupied slot sets it in drag mode. While set,
    /// that item follows the pointer on the screen quad instead of being laid out in its slot.
    /// </summary>
    public static int draggingItemIndex = -1;
    /// <summary>
    /// Used in single-click mode. Tapping an occupied slot selects it, and tapping it again clears
    /// it to -1. removeUsedItem consumes the selected slot and resets this to -1.
    /// </summary>
    public static int selectedItemIndex = -1;
    /// <summary>
    /// Slot highlighted by a playing walkthrough, set by syncWalkthroughItems. Update resets it to
    /// -1 on every frame in which no walkthrough plays.
    /// </summary>
    public static int walkthroughSelectedItem = -1;
    /// <summary>
    /// Stored as an int and compared against casts of InventoryMode. Anything other than
    /// SingleClick follows the drag path.
    /// </summary>
    public static int inventoryMode = (int)InventoryMode.SingleClick;
    // ------------------------------------------------------ INVENTORY SHENANIGANS

    public static PlayerSave save = new PlayerSave();

    /// <summary>
    /// -100 means no rotation hint has been triggered. Update stamps it with LevelTime.time, and
    /// hint alpha is computed from the time elapsed since then, so a negative value keeps hints
    /// faded.
    /// </summary>
    private static float rotationHintTimestamp = -100.0f;
    /// <summary>
    /// The camera entry the view is moving to or resting at. After a push or pop is applied it is
    /// the same object as the top of cameraStack. Awake starts it with a null reference, and
    /// processEvent does nothing until the first push lands.
    /// </summary>
    private static CameraControls.EscapeCamera escapeCamera = null;
    /// <summary>
    /// Stack entry that was on top when an action shot began. The shot blends from its pose.
    /// Non-null means a shot is running, which blocks input and camera signals.
    /// </summary>
    private static CameraControls.EscapeCamera actionCamera = null;
    /// <summary>
    /// The action shot being shown, taken from actionCameraSignal. Its timestamp, delay, transition
    /// and duration form the timeline Update walks through.
    /// </summary>
    private static CameraControls.EscapeCamera actionCameraTarget = null;
    /// <summary>
    /// Pending request from showActionCamera. Update consumes it on its next run, so the latest
    /// call before then wins.
    /// </summary>
    private static CameraControls.EscapeCamera actionCameraSignal = null;
    /// <summary>
    /// Number of back requests still waiting. Update applies at most one per frame, and only when
    /// no transition is running.
    /// </summary>
    private static int cameraSignalPop = 0;
    /// <summary>
    /// Sound pair for the current camera move, picked by setMovementSound from the two camera
    /// elements involved. Null when no pair matches.
    /// </summary>
    private static CameraPairSound movementSound = null;

    /// <summary>
    /// First int of every level save. readLevelSave rejects any other value, so raise it whenever
    /// the layout in writeLevelSave or writeEscapeCamera changes.
    /// </summary>
    private const int LEVEL_SAVE_VERSION = 3;

    /// <summary>
    /// Start fills these three slots with the elements named note1, note2 and note3. processEvent
    /// picks up any of them that is focused when an Up event arrives.
    /// </summary>
    private static Element[] notes = new Element[3];

    /// <summary>
    /// Indexed by levelId - 1, so entry order must follow level ids: level id 26 uses the 26th
    /// entry. The last argument is the level's save version, stored in the save and compared on
    /// load, so raise it when that level's load/save layout changes. Entries with null load and
    /// save keep no level-specific data.
    /// </summary>
    private static LevelDelegates[] levelDelegates = new LevelDelegates[] {
        new LevelDelegates(Level1.init,  Level1.processEvent, Level1.load, Level1.save, 1),
        new LevelDelegates(Level2.init,  Level2.processEvent, Level2.load, Level2.save, 1),
        new LevelDelegates(Level3.init,  Level3.processEvent, Level3.load, Level3.save, 1),
        new LevelDelegates(Level4.init,  Level4.processEvent, Level4.load, Level4.save, 1),
        new LevelDelegates(Level5.init,  Level5.processEvent, Level5.load, Level5.save, 1),
        
        new LevelDelegates(Level6.init,  Level6.processEvent, Level6.load, Level6.save, 2),
        new LevelDelegates(Level7.init,  Level7.processEvent, Level7.load, Level7.save, 1),
        new LevelDelegates(Level8.init,  Level8.processEvent, Level8.load, Level8.save, 1),
        new LevelDelegates(Level9.init,  Level9.processEvent, Level9.load, Level9.save, 1),
        new LevelDelegates(Level10.init, Level10.processEvent, Level10.load, Level10.save, 1),
        new LevelDelegates(Level11.init, Level11.processEvent, Level11.load, Level11.save, 1),
        new LevelDelegates(Level12.init, Level12.processEvent, Level12.load, Level12.save, 1),
        new LevelDelegates(Level13.init, Level13.processEvent, Level13.load, Level13.save, 1),
        new LevelDelegates(Level14.init, Level14.processEvent, Level14.load, Level14.save, 1),
        new LevelDelegates(Level15.init, Level15.processEvent, Level15.load, Level15.save, 1),
        new LevelDelegates(Level16.init, Level16.processEvent, Level16.load, Level16.save, 1),
        new LevelDelegates(Level17.init, Level17.processEvent, Level17.load, Level17.save, 1),
        new LevelDelegates(Level18.init, Level18.processEvent, Level18.load, Level18.save, 1),
        new LevelDelegates(Level19.init, Level19.processEvent, null, null),
        new LevelDelegates(Level20.init, Level20.processEvent, null, null),
        new LevelDelegates(Level21.init, Level21.processEvent, Level21.load, Level21.save),

        new LevelDelegates(Level22.init, Level22.processEvent, Level22.load, Level22.save),

        new LevelDelegates(Level23.init, Level23.processEvent, Level23.load, Level23.save),
        new LevelDelegates(Level24.init, Level24.processEvent, Level24.load, Level24.save, 2),
        new LevelDelegates(Level25.init, Level25.processEvent, Level25.load, Level25.save, 2),
        new LevelDelegates(Level26.init, Level26.processEvent, Level26.load, Level26.save, 3),
        new LevelDelegates(Level27.init, Level27.processEvent, Level27.load, Level27.save),
        new LevelDelegates(Level28.init, Level28.processEvent, Level28.load, Level28.save),
        new LevelDelegates(Level29.init, Level29.processEvent, Level29.load, Level29.save),
        new LevelDelegates(Level30.init, Level30.processEvent, Level30.load, Level30.save, 2),
        new LevelDelegates(Level31.init, Level31.processEvent, Level31.load, Level31.save, 1),
        new LevelDelegates(Level32.init, Level32.processEvent, Level32.load, Level32.save),
        new LevelDelegates(Level33.init, Level33.processEvent, Level33.load, Level33.save, 2),
        new LevelDelegates(Level34.init, Level34.processEvent, Level34.load, Level34.save),
        new LevelDelegates(Level35.init, Level35.processEvent, Level35.load, Level35.save),
        new LevelDelegates(Level36.init, Level36.processEvent, Level36.load, Level36.save, 3),
        new LevelDelegates(Level37.init, Level37.processEvent, Level37.load, Level37.save),
        new LevelDelegates(Level38.init, Level38.processEvent, Level38.load, Level38.save, 2),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(Level41.init, Level41.processEvent, Level41.load, Level41.save, 2),
        new LevelDelegates(Level42.init, Level42.processEvent, Level42.load, Level42.save, 2),
        new LevelDelegates(Level43.init, Level43.processEvent, Level43.load, Level43.save, 2),
        new LevelDelegates(Level44.init, Level44.processEvent, Level44.load, Level44.save, 2),
        new LevelDelegates(Level45.init, Level45.processEvent, Level45.load, Level45.save, 2),
        new LevelDelegates(Level46.init, Level46.processEvent, Level46.load, Level46.save, 2),
        new LevelDelegates(Level47.init, Level47.processEvent, Level47.load, Level47.save, 2),
        new LevelDelegates(Level48.init, Level48.processEvent, Level48.load, Level48.save, 2),
        new LevelDelegates(Level49.init, Level49.processEvent, Level49.load, Level49.save, 2),
        new LevelDelegates(Level50.init, Level50.processEvent, Level50.load, Level50.save, 2),
        new LevelDelegates(Level51.init, Level51.processEvent, Level51.load, Level51.save, 2),
        new LevelDelegates(Level52.init, Level52.processEvent, Level52.load, Level52.save, 2),
        new LevelDelegates(Level53.init, Level53.processEvent, Level53.load, Level53.save, 2),
        new LevelDelegates(Level54.init, Level54.processEvent, Level54.load, Level54.save, 2),
        new LevelDelegates(Level55.init, Level55.processEvent, Level55.load, Level55.save, 2),
        new LevelDelegates(Level56.init, Level56.processEvent, Level56.load, Level56.save, 2),
        new LevelDelegates(Level57.init, Level57.processEvent, Level57.load, Level57.save, 2),
        new LevelDelegates(Level58.init, Level58.processEvent, Level58.load, Level58.save, 2),
        new LevelDelegates(Level59.init, Level59.processEvent, Level59.load, Level59.save, 2),
        new LevelDelegates(Level60.init, Level60.processEvent, Level60.load, Level60.save, 2),
        new LevelDelegates(Level61.init, Level61.processEvent, Level61.load, Level61.save, 2),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(Level63.init, Level63.processEvent, null, null),
        new LevelDelegates(Level64.init, Level64.processEvent, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(Level71.init, Level71.processEvent, Level71.load, Level71.save, 2),
        new LevelDelegates(Level72.init, Level72.processEvent, Level72.load, Level72.save, 2),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(null, null, null, null),
        new LevelDelegates(Level81.init, Level81.processEvent, Level81.load, Level81.save, 2),
        new LevelDelegates(Level82.init, Level82.processEvent, Level82.load, Level82.save, 2)
    };


    /// <summary>
    /// Stores an element as its index in the elements array. readElement can only restore it when
    /// the level registers the same elements in the same order.
    /// </summary>
    public static void writeElement(BinaryWriter writer, Element element)
    {
        writer.Write(Array.IndexOf(elements, element));
    }

    /// <summary>
    /// Inverse of writeElement. The int must be an index written from this level's element table.
    /// </summary>
    public static Element readElement(BinaryReader reader)
    {
        return elements[reader.ReadInt32()];
    }

    /// <summary>
    /// Writes in this order: save-system version, level save version, level-specific data, level
    /// time, open quests, per-element state, camera stack, current camera, and inventory.
    /// readLevelSave reads the same sequence, so both must change together.
    /// </summary>
    public static void writeLevelSave(BinaryWriter writer, int levelSaveId)
    {
        // A level id past the end of the delegate table leaves the stream empty and only logs.
        if (levelSaveId - 1 >= levelDelegates.Length)
        {
            Debug.Log("This level can't be saved! " + levelSaveId);
            return;
        }
        
        writer.Write(LEVEL_SAVE_VERSION);
        // Per-level version from the delegate table, compared again by readLevelSave before the
        // level's own data is read.
        writer.Write(levelDelegates[levelSaveId - 1].saveVersion);
        // The level's own data sits right after the two versions, so its load delegate must
        // consume exactly what its save delegate wrote.
        if (levelDelegates[levelSaveId - 1].save != null)
        {
            levelDelegates[levelSaveId - 1].save(writer);
        }
        // LevelTime.time is stored here. readLevelSave puts it into levelElapsedTime, which Update
        // adds to its clock, so level timers carry on from the saved moment.
        writer.Write(LevelTime.time);
        writer.Write(LevelBase.openQuests.Count);
        for (int i = 0; i < LevelBase.openQuests.Count; i++)
        {
            writer.Write(LevelBase.openQuests[i]);
        }
        // The element count lets readLevelSave reject a save made with a different set of
        // elements.
        writer.Write(elementCount);
        for (int i = 0; i < elementCount; i++)
        {
            // Field order here must match the reads in readLevelSave one for one. Floats and ints
            // come first, then the eight flags, then the transform.
            writer.Write(elements[i].displayed);
            writer.Write(elements[i].current);
            writer.Write(elements[i].target);
            writer.Write(elements[i].commited);
            writer.Write(elements[i].min);
            writer.Write(elements[i].max);
            writer.Write((int)elements[i].repeatMode);
            writer.Write(elements[i].stamp);
            writer.Write(elements[i].currentAtStamp);
            writer.Write(elements[i].direction);
            writer.Write(elements[i].delay);
            writer.Write(elements[i].animateMaterialTo);
            writer.Write(elements[i].craneX);
            writer.Write(elements[i].craneY);
            writer.Write(elements[i].slideStoppedTime);
            writer.Write(elements[i].slideStartedTime);
            writer.Write(elements[i].soundSkipPlays);
            
            writer.Write(elements[i].focused);
            writer.Write(elements[i].hit);
            writer.Write(elements[i].paused);
            writer.Write(elements[i].usable);
            writer.Write(elements[i].visible);
            writer.Write(elements[i].breakable);
            writer.Write(elements[i].dragPriority);
            writer.Write(elements[i].invalidateLaser);
            // World position, rotation and scale are saved for each element, so moved objects come
            // back where they were, whether or not their animation state would put them there.
            UnityUtils.writeVector3(writer, elements[i].gameObject.transform.position);
            UnityUtils.writeQuaternion(writer, elements[i].gameObject.transform.rotation);
            UnityUtils.writeVector3(writer, elements[i].gameObject.transform.localScale);
        }
        // Every stack entry is written in full, and then escapeCamera is written once more after
        // the stack.
        writer.Write(cameraStack.Count);
        for (int i = 0; i < cameraStack.Count; i++)
        {
            writeEscapeCamera(writer, cameraStack[i]);
        }
        writeEscapeCamera(writer, escapeCamera);
        // Each slot gets a flag. Occupied slots also store the item id, the pickup time and the
        // scene item as an element index, and the load side rebuilds the clone from that.
        for (int i = 0; i < inventory.Length; i++)
        {
            if (inventory[i] != null)
            {
                writer.Write(true);
                writer.Write(inventory[i].itemId);
                writer.Write(inventory[i].pickupTimestamp);
                writer.Write(Array.IndexOf(elements, inventory[i].sceneItem));
            }
            else
            {
                writer.Write(false);
            }
        }
    }

    /// <summary>
    /// Writes the camera floats in declaration order and stores reference and path elements as
    /// indices. via and viaBack are each prefixed with their length.
    /// </summary>
    private static void writeEscapeCamera(BinaryWriter writer, CameraControls.EscapeCamera escapeCameraData)
    {
        writer.Write(escapeCameraData.axisX);
        writer.Write(escapeCameraData.axisY);
        
        writer.Write(escapeCameraData.commitedAxisX);
        writer.Write(escapeCameraData.commitedAxisY);
        
        writer.Write(escapeCameraData.timestamp);
        writer.Write(escapeCameraData.duration);
        writer.Write(escapeCameraData.delay);
        writer.Write(escapeCameraData.transition);
        writer.Write(escapeCameraData.distance);
        writer.Write(escapeCameraData.distanceOriginal);
        
        writer.Write(escapeCameraData.recenter);
        writeElement(writer, escapeCameraData.reference);
        writer.Write(escapeCameraData.via.Length);
        for (int i = 0; i < escapeCameraData.via.Length; i++)
        {
            writeElement(writer, escapeCameraData.via[i]);
        }
        writer.Write(escapeCameraData.viaBack.Length);
        for (int i = 0; i < escapeCameraData.viaBack.Length; i++)
        {
            writeElement(writer, escapeCameraData.viaBack[i]);
        }
    }

    /// <summary>
    /// Returns false when the system version, the level version or the element count differs. Each
    /// check runs only after the data before it has been applied, so the level data, time and
    /// quests are already replaced when the element count check fails.
    /// </summary>
    public static bool readLevelSave(BinaryReader reader, int levelIdCheck)
    {
        int versionLevelSystem = reader.ReadInt32();
        if (versionLevelSystem != LEVEL_SAVE_VERSION)
        {
            Debug.Log("Save level file version mismatch disk: v" + versionLevelSystem + " engine v" + LEVEL_SAVE_VERSION);
            return false;
        }
        int versionLevel = reader.ReadInt32();
        // A levelIdCheck of -1 skips the per-level version comparison.
        if (levelIdCheck != -1 && versionLevel != levelDelegates[levelIdCheck - 1].saveVersion)
        {
            Debug.Log("Save level file version mismatch disk: v" + versionLevel + " engine v" + levelDelegates[levelIdCheck - 1].saveVersion);
            return false;
        }
        if (levelDelegates[levelIdCheck - 1].load != null)
        {
            levelDelegates[levelIdCheck - 1].load(reader);
        }
        // The saved level time becomes levelElapsedTime. Update then computes LevelTime.time as
        // the seconds since this scene started plus this value.
        levelElapsedTime = reader.ReadSingle();
        int quests = reader.ReadInt32();
        // Quests are replaced, not merged, so the list holds only what the save contained.
        LevelBase.openQuests = new List<string>();
        for (int i = 0; i < quests; i++)
        {
            LevelBase.openQuests.Add(reader.ReadString());
        }
        int savedElementCount = reader.ReadInt32();
        // Reading more per-element data would be meaningless if the counts differ, because element
        // state is matched purely by index.
        if (savedElementCount != elementCount)
        {
            Debug.Log("Save has the wrong number of elements");
            return false;
        }
        for (int i = 0; i < elementCount; i++)
        {
            elements[i].displayed = reader.ReadSingle();
            elements[i].current = reader.ReadSingle();
            elements[i].target = reader.ReadSingle();
            elements[i].commited = reader.ReadSingle();
            elements[i].min = reader.ReadSingle();
            elements[i].max = reader.ReadSingle();
            elements[i].repeatMode = (RepeatMode)reader.ReadInt32();
            elements[i].stamp = reader.ReadSingle();
            elements[i].currentAtStamp = reader.ReadSingle();
            elements[i].direction = reader.ReadSingle();
            elements[i].delay = reader.ReadSingle();
            elements[i].animateMaterialTo = reader.ReadSingle();
            elements[i].craneX = reader.ReadSingle();
            elements[i].craneY = reader.ReadSingle();
            elements[i].slideStoppedTime = reader.ReadSingle();
            elements[i].slideStartedTime = reader.ReadSingle();
            elements[i].soundSkipPlays = reader.ReadInt32();
            
            elements[i].focused = reader.ReadBoolean();
            elements[i].hit = reader.ReadBoolean();
            elements[i].paused = reader.ReadBoolean();
            elements[i].usable = reader.ReadBoolean();
            elements[i].visible = reader.ReadBoolean();
            elements[i].breakable = reader.ReadBoolean();
            elements[i].dragPriority = reader.ReadBoolean();
            elements[i].invalidateLaser = reader.ReadBoolean();
            elements[i].gameObject.transform.position = UnityUtils.readVector3(reader);
            elements[i].gameObject.transform.rotation = UnityUtils.readQuaternion(reader);
            elements[i].gameObject.transform.localScale = UnityUtils.readVector3(reader);
            // Elements with a material animation get their highlight material synced to the
            // restored state right away.
            if (elements[i].animateMaterialTo != 0)
            {
                LevelBase.syncHighlightMaterial(elements[i]);
            }
        }
        int stackCount = reader.ReadInt32();
        // The stack is rebuilt from new EscapeCamera objects.
        cameraStack.Clear();
        for (int i = 0; i < stackCount; i++)
        {
            CameraControls.EscapeCamera newCamera = new CameraControls.EscapeCamera();
            readEscapeCamera(reader, ref newCamera);
            cameraStack.Add(newCamera);
        }
        // The current camera is read into the existing escapeCamera object, field by field.
        readEscapeCamera(reader, ref escapeCamera);

        // Each saved item gets a new clone from its scene element, parented under its slot anchor
        // by setupItemFromSceneItem, and empty slots are set to null.
        for (int i = 0; i < inventory.Length; i++)
        {
            if (reader.ReadBoolean())
            {
                inventory[i] = new Item();
                inventory[i].itemId = reader.ReadInt32();
                inventory[i].pickupTimestamp = reader.ReadSingle();
                int sceneItemIndex = reader.ReadInt32();
                inventory[i].sceneItem = elements[sceneItemIndex];
                setupItemFromSceneItem(i, inventory[i], inventory[i].sceneItem);
            }
            else
            {
                inventory[i] = null;
            }
        }

        return true;
    }

    /// <summary>
    /// Fills the fields of the passed camera in the exact order writeEscapeCamera wrote them.
    /// reference, via and viaBack are resolved through the elements array, so the same registration
    /// order is required.
    /// </summary>
    private static void readEscapeCamera(BinaryReader reader, ref CameraControls.EscapeCamera newCamera)
    {
        newCamera.axisX = reader.ReadSingle();
        newCamera.axisY = reader.ReadSingle();
        
        newCamera.commitedAxisX = reader.ReadSingle();
        newCamera.commitedAxisY = reader.ReadSingle();
        
        newCamera.timestamp = reader.ReadSingle();
        newCamera.duration = reader.ReadSingle();
        newCamera.delay = reader.ReadSingle();
        newCamera.transition = reader.ReadSingle();
        newCamera.distance = reader.ReadSingle();
        newCamera.distanceOriginal = reader.ReadSingle();

        newCamera.recenter = reader.ReadBoolean();
        newCamera.reference = elements[reader.ReadInt32()];
        int viaSize = reader.ReadInt32();
        newCamera.via = new Element[viaSize];
        for (int i = 0; i < viaSize; i++)
        {
            newCamera.via[i] = elements[reader.ReadInt32()];
        }
        int viaBackSize = reader.ReadInt32();
        newCamera.viaBack = new Element[viaBackSize];
        for (int i = 0; i < viaBackSize; i++)
        {
            newCamera.viaBack[i] = elements[reader.ReadInt32()];
        }
    }

    /// <summary>
    /// -1 when inactive. The Spin180 opening sets it to 1.5, and Update counts it down. Above 0.9
    /// the transition clock is held at 0, and while it is non-negative the camera counts as busy
    /// and drag rotation is off.
    /// </summary>
    private float cameraTransitionStartTimer = -1.0f;

    /// <summary>
    /// Bundle of the callbacks one level supplies, plus the version number of that level's own save
    /// data.
    /// </summary>
    public class LevelDelegates
    {

        public delegate void LoadDelegate(BinaryReader reader);
        public delegate void SaveDelegate(BinaryWriter writer);
        public delegate void ProcessEventDelegate(InteractionEventType type);
        public delegate void InitDelegate();

        public InitDelegate init;
        public ProcessEventDelegate processEvent;
        public LoadDelegate load;
        public SaveDelegate save;
        
        /// <summary>
        /// Defaults to 0 when the constructor omits it. writeLevelSave stores it and readLevelSave
        /// compares against it.
        /// </summary>
        public int saveVersion;
        
        public LevelDelegates(CameraControls.LevelDelegates.InitDelegate init, CameraControls.LevelDelegates.ProcessEventDelegate processEvent, CameraControls.LevelDelegates.LoadDelegate load, CameraControls.LevelDelegates.SaveDelegate save, int saveVersion = 0)
        {
            this.init = init;
            this.processEvent = processEvent;
            this.load = load;
            this.save = save;
            this.saveVersion = saveVersion;
        }
    }

    /// <summary>
    /// Static state outlives scene loads, so every static the level relies on is reset here before
    /// Start runs the level's init delegate.
    /// </summary>
    void Awake()
    {
		faraway3endingOverlay = 0.0f;
        shakeItemsTimestamp = -1.0f;
        levelElapsedTime = 0.0f;
        
        // Init Save
        PlayerSave.init();

        // Audio must be loaded before any element sound sources are created in Start.
        Products.init();
        
        AudioLib.load();
        AudioPlayer.init();
        AudioPlayer.playSoundtracks(AudioPlayer.gameSoundtracks);
        
        // Init UI
        if (!UnityEngine.SceneManagement.SceneManager.GetSceneByName("GameUI").IsValid())
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("GameUI", UnityEngine.SceneManagement.LoadSceneMode.Additive);
        }

        // Init First Person Camera
        cameraDistanceThreshold = 60.0f;

        shakeTimestamp = -1.0f;
        // Empty until level init provides per-item placement offsets. Until then items use the
        // fit-to-bounds default.
        LevelBase.itemTransforms = new ItemTransformOffset[0];
        LevelBase.items = null;

        activeNote = null;

        escapeCamera = new EscapeCamera();
        mainCamera = gameObject.GetComponent<Camera>();
        elementCache = new Dictionary<int, Vector3>();
        // Back and pop never remove stack entries at or below this count, so 1 keeps the starting
        // camera.
        cameraStackLockIndex = 1;
        hintHintTimestamp = 0.0f;
        levelStartTimestamp = -1.0f;
        levelEndTimestamp = -1.0f;
        levelAlreadyCompleted = false;
        showMenuTimestamp = -1.0f;
        elementCount = 0;
        actionCamera = null;
        actionCameraTarget = null;
        actionCameraSignal = null;
        cameraSignalPop = 0;
        cameraInTransition = false;
        draggingItemIndex = -1;
        selectedItemIndex = -1;
        walkthroughSelectedItem = -1;
        rotationHintTimestamp = -100.0f;

        // Both are static, so pushes and pops left over from a previous level are dropped here.
        cameraSignalPush.Clear();
        cameraStack.Clear();

        backButtonActiveCurrent = false;
        // Six slots. Their indices must line up with the slot anchors and the UI slot arrays used
        // in Update.
        inventory = new Item[6];

        inventorySlotPositions = inventorySlotsConnector;
        inventorySlotPositionsWalkthrough = inventorySlotsConnectorWalkthrough;
        itemsGame = itemsGameConnector;
        itemsWalkthrough = itemsWalkthroughConnector;
        screenQuad = screenQuadConnector;
        
        itemCamera = itemCameraConnector;

        // The level root is found by tag. An inactive copy of it is kept in hiddenClone under a
        // fixed name.
        GameObject levelObject = GameObject.FindWithTag("Level");
        hiddenClone = GameObject.Instantiate(levelObject);
        hiddenClone.name = "WalkthroughClone";
        hiddenClone.SetActive(false);
        
        levelContainer = levelObject.GetComponent<LevelContainer>();
        // levelNumber becomes the 1-based position of this level id in the chapter mapping that
        // contains it. The loop does not break, so a later chapter wins, and 0 means the id was
        // not found.
        levelNumber = 0;
        Menu.lastLevel = levelContainer.levelId;
        
        for (int i = 0; i < Menu.levelMapping.Length; ++i)
        {
            int[] chapterMapping = Menu.levelMapping[i];
            int findLevelIndex = Array.IndexOf(chapterMapping, levelContainer.levelId);
            if (findLevelIndex != -1)
            {
                levelNumber = findLevelIndex + 1;
            }
        }
        
        UnityEngine.Analytics.Experimental.AnalyticsEvent.LevelStart(levelNumber);

        // Only level ids below 20 are tinted. The table is indexed by levelNumber - 1 and guarded
        // on both ends, so levelNumber 0 skips it.
        if (levelContainer.levelId < 20)
        {
            uint[] waterColors = {
                0x7FB8B478, 0x7FB8B478, 0x99ADA378, 0x99ADA378, 0x99ADA378, 0x89C9C478, 0x00EAFF78, 0x89C9C478,
                0x89C9C478, 0xC7997B78, 0x70DDE778, 0xC7997B78, 0xAEB2B378, 0x6CC9D578, 0x2CC4D878, 0xA4A8A478,
                0xC7997B78, 0xC7997B78, 0x5EBD8678, 0x5EBD8678, 0x5EBD8678, 0x5EBD8678, 0x5EBD8678, 0x5EBD8678
            };
            if (levelNumber - 1 < waterColors.Length && levelNumber > 0)
            {
                for (int i = 0; i < levelObject.transform.childCount; ++i)
                {
                    Renderer findRenderer = levelObject.transform.GetChild(i).GetComponent<Renderer>();
                    // Only direct children whose shared material is named PWater are tinted.
                    // Assigning through material works on the renderer's own material instance.
                    if (findRenderer != null && findRenderer.sharedMaterial.name == "PWater")
                    {
                        uint wantedColorHex = waterColors[levelNumber-1];
                        Color wantedColor = UnityUtils.hexToColor32(wantedColorHex);
                        findRenderer.material.SetColor("_TintColor", wantedColor);
                    }
                }
            }
        }
        
        // Copied into a static so the static FakeFocusAllObjects can reach the inspector material.
        fakeFocusMaterial = fakeFocusMaterialRef;
    }

    /// <summary>
    /// Builds localization keys from the level number and note id, so level 4 note 2 reads
    /// "f3level4Note2" for the text and "f3level4NoteDate" for the date. Only note 3 gets a footer.
    /// Text starting with "%drawing" hides every text field and shows a sprite loaded from
    /// Resources, at the path given by that text with all '%' removed.
    /// </summary>
    public static void assignNoteData(Note note, int levelNumber, int noteId) {
        note.count.text = noteId + "/3";
        note.date.text = Localization.lookupInDictionary("f3level" + levelNumber + "NoteDate");
        note.text.text = Localization.lookupInDictionary("f3level" + levelNumber + "Note" + noteId);

        note.footer.text = noteId == 3 ? Localization.lookupInDictionary("f3level" + levelNumber + "Coord$") : string.Empty;

        string noteText = Localization.lookupInDictionary("f3level" + levelNumber + "Note" + noteId);
        if (noteText.StartsWith("%drawing")) {
            note.count.enabled = false;
            note.date.enabled = false;
            note.text.enabled = false;
            note.footer.enabled = false;

            string spritePath = noteText.Replace("%", string.Empty);
            note.border.overrideSprite = UnityEngine.Resources.Load<Sprite>(spritePath);
        } else {
            note.count.enabled = true;
            note.date.enabled = true;
            note.text.enabled = true;
            note.footer.enabled = true;
            note.border.overrideSprite = null;
        }
    }

    /// <summary>
    /// Saves the level when the app is paused.
    /// </summary>
    void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            saveLevel();
        }
    }

    /// <summary>
    /// Order matters here: the level init delegate registers elements, and audio sources, note
    /// lookups and highlight values all read the registered elements afterwards.
    /// </summary>
    void Start()
    {
		Menu.finishedLastLevelSignal = false;

		firstCameraMode = FirstCameraMode.FlyIn;

        
        LevelTime.deltaTime = Time.deltaTime;
        LevelTime.time = 0;
        performSave = 0f;
        Menu.commonInit();
        levelStartTimestamp = Time.time;
        
        numBreakablesBroken = 0;
        numBreakablesOnLevel = 0;
        
        // Only the upper bound of the delegate table is checked.
        if (levelContainer.levelId - 1 < levelDelegates.Length)
        {
            levelDelegates[levelContainer.levelId - 1].init();
        }

        // For these level ids loadLevelSignal is cleared, so LateUpdate never restores a save for
        // them.
        if (levelContainer.levelId == 102
            || levelContainer.levelId == 20
            || levelContainer.levelId == 59)
        {
            loadLevelSignal = false;
            GameServices.saveAchievement("ACHIEVEMENT_ID_SPECIAL_LEVEL");
        }

        // Level 102 sets up its own 360-degree camera and pushes it as the first camera.
        if (levelContainer.levelId == 102)
        {
            LevelBase102.initLevel();
            LevelBase102.autoCamera.cameraType = CameraType.LookX360;
            pushCamera(LevelBase102.autoCamera);
        }
        
        // Must run after init so the sound sources exist for every registered element.
        createAudioSourcesForElements();

        InGameUI.levelName.text = levelNumber + ".";
        
        // Under the test recorder this level's collected notes are reset, so recorded runs always
        // start with all notes present.
        if (TestRecorder.instance)
            PlayerSave.current.notesCollected[Menu.lastLevel-1] = 0;
        // The skybox material is copied, so the per-frame _Rotation change in Update never alters
        // the shared asset.
        RenderSettings.skybox = new Material(RenderSettings.skybox);
        
        // Level Notes
        foreach(Element element in elements) {
            if (element != null && element.gameObject != null) {
                if (element.gameObject.name == "note1") {
                    notes[0] = element;
                    if ((PlayerSave.current.notesCollected[Menu.lastLevel-1] & 1) != 0) {
                        element.visible = false;
                    }
                }
                if (element.gameObject.name == "note2") {
                    notes[1] = element;
                    if ((PlayerSave.current.notesCollected[Menu.lastLevel-1] & 2) != 0) {
                        element.visible = false;
                    }
                }
                if (element.gameObject.name == "note3") {
                    notes[2] = element;
                    if ((PlayerSave.current.notesCollected[Menu.lastLevel-1] & 4) != 0) {
                        element.visible = false;
                    }
                }
                // The material's starting highlight value is recorded for elements with a material
                // animation.
                if (element.animateMaterialTo != 0) {
                    MeshRenderer meshRenderer = element.gameObject.GetComponent<MeshRenderer>();
                    element.originalHighlight = meshRenderer.sharedMaterial.GetFloat("_Highlight");
                }
            }
        }
        // The notes menu always gets all three entries, whether or not they are collected.
        assignNoteData(InGameUI.notesMenu[0], levelNumber, 1);
        assignNoteData(InGameUI.notesMenu[1], levelNumber, 2);
        assignNoteData(InGameUI.notesMenu[2], levelNumber, 3);
    }

    /// <summary>
    /// Returns the reference of the top stack entry. The stack must not be empty.
    /// </summary>
    public static Element getCurrentCamera()
    {
        return cameraStack[cameraStack.Count - 1].reference;
    }

    /// <summary>
    /// Attaches a 3D audio source to each element sound that is set. Slide sounds start silent
    /// because Update fades them in only while the element moves.
    /// </summary>
    public static void createAudioSourcesForElements()
    {
        for (int i = 0; i < elementCount; i++)
        {
            Element element = elements[i];
            if (element.soundSlide != null)
            {
                AudioPlayer.create3DSource(element.soundSlide, element.gameObject);
                element.soundSlide.source.volume = 0.0f;
            }
            if (element.soundActivate != null)
            {
                AudioPlayer.create3DSource(element.soundActivate, element.gameObject);
            }
            if (element.soundLoop != null)
            {
                AudioPlayer.create3DSource(element.soundLoop, element.gameObject);
            }
            if (element.soundHotspot != null)
            {
                AudioPlayer.create3DSource(element.soundHotspot, element.gameObject);
            }
            if (element.soundGrab != null)
            {
                AudioPlayer.create3DSource(element.soundGrab, element.gameObject);
            }
            if (element.soundRelease != null)
            {
                AudioPlayer.create3DSource(element.soundRelease, element.gameObject);
            }
            if (element.soundCustom != null)
            {
                AudioPlayer.create3DSource(element.soundCustom, element.gameObject);
            }
            // The stamp gives the slide fade logic in Update a starting point for every element.
            element.slideStartedTime = LevelTime.time;
        }
    }
    
    /// <summary>
    /// Plays the walkthrough for the first open quest. With no quests it plays nothing and returns
    /// an empty string.
    /// </summary>
    public static string playWalkthrough()
    {
        string quest = getNextQuest();
        if (quest != string.Empty)
        {
            WalkthroughSystem.loadWalkthrough(levelContainer.levelId, quest);
            WalkthroughSystem.play();
        }
        return quest;
    }
    
    /// <summary>
    /// The first entry of openQuests is treated as the current quest.
    /// </summary>
    public static string getNextQuest()
    {
        if (LevelBase.openQuests.Count > 0)
        {
            return LevelBase.openQuests[0];
        }
        return string.Empty;
    }

    public static void closeWalkthrough()
    {
        WalkthroughSystem.stop();
    }
    
    /// <summary>
    /// For each walkthrough slot, clears the anchor's children and clones the item at
    /// itemAltObjects[index]. The clone gets that item's offset when itemTransforms has one,
    /// otherwise zero offset at unit scale. A negative index leaves the slot empty, and the loop
    /// stops at the shorter array.
    /// </summary>
    public static void syncWalkthroughItems(int[] itemIndicies, int selectedItem)
    {
        for (int i = 0; i < Mathf.Min(inventorySlotPositionsWalkthrough.Length, itemIndicies.Length); i++)
        {
            GameObject layerItemSlotObject = inventorySlotPositionsWalkthrough[i];
            for (int j = 0; j < layerItemSlotObject.transform.childCount; j++) {
                // Destroy is deferred to the end of the frame, so old and new clones coexist until
                // then.
                GameObject.Destroy(layerItemSlotObject.transform.GetChild(j).gameObject);
            }
            int inventoryIndex = itemIndicies[i];
            if (inventoryIndex >= 0)
            {
                Element sceneItem = LevelBase.itemAltObjects[inventoryIndex];
                

                // The clone is made under the source's parent with its world pose, then moved
                // under the slot anchor and onto the Item layer so only the item camera draws it.
                GameObject clone = GameObject.Instantiate(sceneItem.gameObject, sceneItem.gameObject.transform.parent, true);
                clone.SetActive(true);
                clone.transform.SetParent(layerItemSlotObject.transform, true);
                clone.layer = LayerMask.NameToLayer("Item");
                Vector3 itemScale = Vector3.one;
                ItemTransformOffset transformOffset = new ItemTransformOffset(Vector3.zero, Quaternion.identity, itemScale);
                if (inventoryIndex < LevelBase.itemTransforms.Length)
                {
                    transformOffset = LevelBase.itemTransforms[inventoryIndex];
                }
                clone.transform.localPosition = transformOffset.position;
                clone.transform.localRotation = transformOffset.rotation;
                clone.transform.localScale = transformOffset.scale;
            }
        }

        // Stored for the slot highlight loop in Update.
        walkthroughSelectedItem = selectedItem;
    }

    /// <summary>
    /// Hides the pointer image when the finger state is None. Otherwise it projects the world point
    /// to the screen, then into the pointer parent's local space through the UI camera.
    /// </summary>
    public static void syncWalkthroughPointer(Vector3 position, FingerState state)
    {
        InGameUI.pointer.color = (state == FingerState.None) ? new Color(1.0f, 1.0f, 1.0f, 0.0f) : Color.white;

        Vector3 position3D = mainCamera.WorldToScreenPoint(position);
        Vector2 localPosition = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(InGameUI.pointer.gameObject.GetComponent<RectTransform>().parent as RectTransform, position3D, InGameUI.uiCamera, out localPosition);

        InGameUI.pointer.GetComponent<RectTransform>().localPosition = new Vector3(localPosition.x, localPosition.y, 0.0f);
    }

    /// <summary>
    /// Replacing the cache leaves every laser without a stored signature, so each one is raycast
    /// again on the next Update.
    /// </summary>
    public static void invalidateLaserCache()
    {
        elementCache = new Dictionary<int, Vector3>();
    }

    /// <summary>
    /// Reads the note number from the digits after the last "note" in the element name:
    /// "room.note2" gives 2, slot index 1 and bit 2. Sets that bit for this level, flies the note
    /// toward the screen, fills the note UI and checks the note achievements.
    /// </summary>
    public static void takeNote(Element note)
    {
        string[] noteTag = Regex.Split(note.name, "note");
        int noteNum = int.Parse(noteTag[noteTag.Length - 1]);
        int noteIndex = noteNum - 1;
        
        // Awake sets Menu.lastLevel to this same level id, so this bit matches the one Start reads
        // to hide collected notes.
        PlayerSave.current.notesCollected[levelContainer.levelId-1] |= (byte)(1 << noteIndex);

        // Reparented under the item camera and moved to the Note layer, so it draws above the
        // scene.
        note.gameObject.transform.SetParent(itemCamera.transform);
        note.gameObject.layer = LayerMask.NameToLayer("Note");
        
        // Start pose for the fly-in that Update lerps from.
        activeNotePosition = note.gameObject.transform.position;
        activeNoteRotation = note.gameObject.transform.rotation;
        activeNoteScale = note.gameObject.transform.localScale;

        // Target scale so the note's bounds fill a fixed size. With extents of length 0.5 and unit
        // local scale (length about 1.732), the result is 1.05 / 0.5 × 1.732, about 3.64.
        float noteSize = 1.05f / note.gameObject.GetComponent<MeshRenderer>().bounds.extents.magnitude * note.gameObject.transform.localScale.magnitude;
        activeNoteScaleTarget = new Vector3(noteSize, noteSize, noteSize);

        // Update reaches the target pose after 0.5 s and hides the note after 1 s.
        activeNoteTimestamp = LevelTime.time;

        assignNoteData(InGameUI.note, levelNumber, noteNum);

        activeNote = note;

        InGameUI.noteOpen();
        AudioPlayer.play2D(new Sound(AudioLib.notePickup, 0.5f));
        
        if (noteIndex == 2)
        {
            GameServices.saveAchievement("ACHIEVEMENT_ID_THIRD_NOTE");
        }
        
        // Counts the set bits across every level in chapter mapping 2. The all-notes achievement
        // needs three per level, so 18 levels need 54.
        int notesCollected = 0;
        for (int i = 0; i < Menu.levelMapping[2].Length; ++i)
        {
            if ((PlayerSave.current.notesCollected[Menu.levelMapping[2][i]-1] & 1) != 0)
            {
                notesCollected++;
            }
            if ((PlayerSave.current.notesCollected[Menu.levelMapping[2][i]-1] & 2) != 0)
            {
                notesCollected++;
            }
            if ((PlayerSave.current.notesCollected[Menu.levelMapping[2][i]-1] & 4) != 0)
            {
                notesCollected++;
            }
        }

        if (notesCollected == Menu.levelMapping[2].Length*3)
        {
            GameServices.saveAchievement(GameServices.achievementAllNotes);
        }
    }

    /// <summary>
    /// Any pickup attempt resets the hint timer. A full inventory shakes the slots and returns
    /// false without changing anything. Otherwise the item takes the first empty slot and a clone
    /// of sceneItem is placed there.
    /// </summary>
    public static bool takeItem(Element sceneItem, int itemId, bool disableSceneItem = true, bool playTakeSound = true)
    {
        hintHintTimestamp = LevelTime.time;
        int firstEmptySlot = System.Array.IndexOf(inventory, null);
        if (firstEmptySlot == -1)
        {
            Debug.Log("No more room in the inventory");
            LevelBase.stampTimer(ref shakeItemsTimestamp);
            return false;
        }

        Item item = new Item();
        inventory[firstEmptySlot] = item;
        item.itemId = itemId;
        item.pickupTimestamp = LevelTime.time;
        item.sceneItem = sceneItem;

        setupItemFromSceneItem(firstEmptySlot, item, item.sceneItem);
        
        if (disableSceneItem)
        {
            sceneItem.visible = false;
        }
        
        if (playTakeSound)
        {
            AudioPlayer.play2D(new Sound(AudioLib.itemPickup, false, 50.0f, 70.0f, 1.0f));
        }
        
        return true;
    }

    /// <summary>
    /// Clones the scene object in its own parent with the same local pose, then reparents the clone
    /// under the slot anchor while keeping its world pose, so the item starts where the object was
    /// in the scene. The recorded local pose is where Update's pickup animation starts from.
    /// </summary>
    public static void setupItemFromSceneItem(int itemIndex, Item item, Element sceneItem)
    {
        MeshFilter meshFilter = sceneItem.gameObject.GetComponent<MeshFilter>();
        Bounds meshBounds = meshFilter.mesh.bounds;
        // The bounding sphere comes from the mesh bounds. Its radius sets the default fit scale in
        // Update.
        item.boundingSphere = new BoundingSphere(meshBounds.center, meshBounds.extents.magnitude);
        item.gameObject = UnityEngine.Object.Instantiate(sceneItem.gameObject, sceneItem.gameObject.transform.parent, true);
        item.gameObject.transform.localPosition = sceneItem.gameObject.transform.localPosition;
        item.gameObject.transform.localRotation = sceneItem.gameObject.transform.localRotation;
        item.gameObject.transform.localScale = sceneItem.gameObject.transform.localScale;
        item.gameObject.SetActive(true);
        item.gameObject.transform.SetParent(inventorySlotPositions[itemIndex].transform, true);
        item.gameObject.layer = LayerMask.NameToLayer("Item");
        // The clone's pose, now in slot-local space, is recorded as the origin for the pickup
        // animation.
        item.originalPosition = item.gameObject.transform.localPosition;
        item.originalRotation = item.gameObject.transform.localRotation;
        item.originalScale = item.gameObject.transform.localScale;
    }

    /// <summary>
    /// The enum value, converted to an int, indexes both item lists. The inventory clone comes from
    /// the alternate object, and only the primary scene object is hidden.
    /// </summary>
    public static bool takeItem<T>(T itemEnum, bool disableSceneItem = true, bool playTakeSound = true) where T: IConvertible
    {
        hintHintTimestamp = LevelTime.time;
        int firstEmptySlot = System.Array.IndexOf(inventory, null);
        int itemId = Convert.ToInt32(itemEnum);
        if (firstEmptySlot == -1)
        {
            Debug.Log("No more room in the inventory");
            LevelBase.stampTimer(ref shakeItemsTimestamp);
            return false;
        }

        Element sceneItem = LevelBase.itemObjects[itemId];
        Element walkthroughItem = LevelBase.itemAltObjects[itemId];
        Item item = new Item();
        inventory[firstEmptySlot] = item;
        item.itemId = itemId;
        item.pickupTimestamp = LevelTime.time;
        item.sceneItem = walkthroughItem;
        
        setupItemFromSceneItem(firstEmptySlot, item, item.sceneItem);
        
        if (disableSceneItem)
        {
            sceneItem.visible = false;
        }
        
        if (playTakeSound)
        {
            AudioPlayer.play2D(new Sound(AudioLib.itemPickup, false, 50.0f, 70.0f, 1.0f));
        }
        
        return true;
    }

    /// <summary>
    /// Frees the active slot: the selected slot in single-click mode, the dragged slot otherwise.
    /// The slot must be occupied. Single-click mode also clears the selection.
    /// </summary>
    public static void removeUsedItem()
    {
        int itemIndex = (inventoryMode == (int)InventoryMode.SingleClick) ? selectedItemIndex : draggingItemIndex;
        Item item = inventory[itemIndex];
        UnityEngine.Object.Destroy(item.gameObject);
        inventory[itemIndex] = null;
        if (inventoryMode == (int)InventoryMode.SingleClick)
        {
            selectedItemIndex = -1;
        }
    }
    
    private float logClamp(float value, float min, float max)
    {
        if (value < min)
        {
            float offScreen = Mathf.Abs(value - min);
            return min - (1 - Mathf.Pow(0.5f, offScreen)) * 0.1f;
        }
        else if (value > max)
        {
            float offScreen = Mathf.Abs(value - max);
            return max + (1 - Mathf.Pow(0.5f, offScreen)) * 0.1f;
        }
        else
        {
            return value;
        }
    }

    private void updateRotationAxis(CameraAxisRotation axis, float change, bool moving)
    {
        if (moving)
        {
            axis.current = axis.current + change;
        }
        else
        {
            axis.current = Mathf.SmoothStep(axis.current, axis.start, Time.deltaTime * 10.0f);
        }

        axis.currentSmooth = Mathf.SmoothStep(logClamp(axis.current, axis.min, axis.max), axis.currentSmooth, Time.deltaTime);
    }

    /// <summary>
    /// Queues an action shot that Update starts on its next run. Transition is raised to at least
    /// 0.05 s because Update divides by it.
    /// </summary>
    public static void showActionCamera(Element cameraElement, float duration = 4.0f, float delay = 0.0f, float transition = 0.5f)
    {
        actionCameraSignal = new EscapeCamera();
        actionCameraSignal.reference = cameraElement;
        actionCameraSignal.timestamp = LevelTime.time;
        actionCameraSignal.duration = duration;
        actionCameraSignal.transition = Mathf.Max(0.05f, transition);
        actionCameraSignal.delay = delay;
    }

    /// <summary>
    /// Returns false when the element is already the target, or when any push or pop is still
    /// queued. A push made in those cases is dropped, not queued.
    /// </summary>
    public static bool readyToPushCam(Element cameraElement)
    {
        if (escapeCamera.reference == cameraElement)
        {
            return false;
        }
        if (cameraSignalPush.Count > 0 || cameraSignalPop > 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Builds a stack entry with the path and keyframe distance and queues it. Update moves the
    /// camera when no transition is running.
    /// </summary>
    public static void pushCamera(Element cameraElement, Element[] via, float speed = 1.0f, bool inheritAxisAngle = false, bool waitForFullTransition = false, bool removeLoops = false, float axisAngleOverride = float.NaN)
    {
        // A save counter above 20 is raised to just over the idle threshold.
        if (performSave > SAVE_PUSH_TRESHOLD)
        {
            performSave = SAVE_IDLE_TRESHOLD + 1;
        }
        
        if (!readyToPushCam(cameraElement))
        {
            return;
        }

        // Cuts the stack back to before the first entry that already holds this camera. A stack
        // [A, B, C] with B pushed becomes [A] plus the queued B, so loops do not grow the stack.
        if (removeLoops)
        {
            for (int i = 0; i < cameraStack.Count; ++i)
            {
                if (cameraStack[i].reference == cameraElement)
                {
                    cameraStack.RemoveRange(i, cameraStack.Count - i);
                    break;
                }
            }
        }

        EscapeCamera overridePush = new EscapeCamera();
        overridePush.reference = cameraElement;
        // Yaw is inherited only between two 360-degree look cameras. Otherwise an explicit
        // override angle is used when given.
        if (cameraElement != null && 
            cameraElement.cameraType == CameraType.LookX360 && 
            escapeCamera != null && escapeCamera.reference != null && 
            escapeCamera.reference.cameraType == CameraType.LookX360 && 
            inheritAxisAngle)
        {
            overridePush.commitedAxisX = overridePush.axisX = escapeCamera.axisX;
        }
        else if (!float.IsNaN(axisAngleOverride))
        {
            overridePush.commitedAxisX = overridePush.axisX = axisAngleOverride;
        }

        // The path is the via points followed by the destination. via and viaBack get separate
        // arrays with the same contents, and a pop walks viaBack in reverse.
        List<Element> viaBackArray = new List<Element>(via);
        viaBackArray.Add(cameraElement);
        overridePush.viaBack = viaBackArray.ToArray();
        overridePush.via = viaBackArray.ToArray();

        // Sums keyframe distances from the current camera to the first via point, then along each
        // pair of path points. With no current camera the distance stays 0.
        if (escapeCamera != null && escapeCamera.reference != null)
        {
            overridePush.distance = calculateCameraKeyframeDistance(
                overridePush.via[0].gameObject.transform.position,
                overridePush.via[0].gameObject.transform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f),
                escapeCamera.reference.gameObject.transform.position,
                escapeCamera.reference.gameObject.transform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f));

            for (int i = 0; i < overridePush.via.Length - 1; ++i)
            {
                overridePush.distance += calculateCameraKeyframeDistance(
                    overridePush.via[i].gameObject.transform.position,
                    overridePush.via[i].gameObject.transform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f),
                    overridePush.via[i + 1].gameObject.transform.position,
                    overridePush.via[i + 1].gameObject.transform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f));
            }
        }
        
        // Speed divides the distance, so speed 2 halves the distance and shortens the duration
        // scaling. distanceOriginal keeps the value for the return trip.
        overridePush.distance /= speed;
        overridePush.distanceOriginal = overridePush.distance;
        cameraSignalPush.Enqueue(overridePush);
    }

    private static float totalSegementsLength(int replacementCount = -1)
    {
        float totalLength = 0.0f;
        int count = (replacementCount < 0 ? cameraAnimationSegments.Count : replacementCount);
        for (int i = 0; i < count; i++)
        {
            totalLength += cameraAnimationSegments[i].length;
        }

        return totalLength;
    }

    private static int segmentForPlaybackTime(float amountMoved, out float segmentStartPosition)
    {
        segmentStartPosition = 0.0f;
        float totalMoved = 0.0f;
        for (int i = 0; i < cameraAnimationSegments.Count; i++)
        {
            segmentStartPosition = totalMoved;
            totalMoved += cameraAnimationSegments[i].length;
            if (amountMoved < totalMoved)
            {
                return i;
            }
        }

        return cameraAnimationSegments.Count - 1;
    }

    private static Vector3 positionForPlaybackTime(float amountMoved)
    {
        float segmentStartPosition;
        int segmentIndex = segmentForPlaybackTime(amountMoved, out segmentStartPosition);
        CameraSegment segment = cameraAnimationSegments[segmentIndex];
        
        float t = Mathf.Clamp01(segment.length == 0.0f ? 0.0f : (amountMoved - segmentStartPosition) / segment.length);

        return (1 - t) * (1 - t) * segment.positionA + 2.0f * t * (1 - t) * segment.positionB + t * t * segment.positionC;
    }
    
    private static Quaternion rotationForPlaybackTime(float amountMoved)
    {
        float segmentStartPosition;
        int segmentIndex = segmentForPlaybackTime(amountMoved, out segmentStartPosition);
        CameraSegment segment = cameraAnimationSegments[segmentIndex];
        
        float t = Mathf.Clamp01(segment.length == 0.0f ? 0.0f : (amountMoved - segmentStartPosition) / segment.length);
        
        return Quaternion.Lerp(segment.rotationA, segment.rotationC, t * t);
    }

    private static void cameraInsertSegment(Vector3 position, Quaternion rotation, EscapeCamera returnPoint)
    {
        float currentTimeElapsed = 0.0f;
        float currentSegementStart;
        int currentSegmentIndex = segmentForPlaybackTime(currentTimeElapsed, out currentSegementStart);

        int lastSegment = cameraAnimationSegments.Count - 1;
        if (lastSegment == -1)
        {
            CameraSegment segment = new CameraSegment();
            segment.returnPoint = returnPoint;
            segment.positionC = segment.positionB = segment.positionA = position;
            segment.rotationC = segment.rotationB = segment.rotationA = rotation;
            segment.length = 0.0f;
            cameraAnimationSegments.Add(segment);


            CameraSegment endSegment = new CameraSegment();
            endSegment.positionC = endSegment.positionB = endSegment.positionA = position;
            endSegment.rotationC = endSegment.rotationB = endSegment.rotationA = rotation;
            endSegment.length = 0.0f;
            cameraAnimationSegments.Add(endSegment);
        }
        else
        {
            Vector3 startPosition = cameraAnimationSegments[lastSegment].positionA;
            Quaternion startRotation = cameraAnimationSegments[lastSegment].rotationA;
            if (currentSegmentIndex == lastSegment)
            {
                startPosition = positionForPlaybackTime(currentTimeElapsed);
                startRotation = rotationForPlaybackTime(currentTimeElapsed);
            }
            Vector3 currentPosition = cameraAnimationSegments[lastSegment].positionC;
            Quaternion currentRotation = cameraAnimationSegments[lastSegment].rotationC;
            cameraAnimationSegments.RemoveAt(lastSegment);

            float distance = Vector3.Distance(currentPosition, position);
            float maxDistance = Mathf.Min(distance * 0.5f, 0.1f);

            Vector3 positionA = Vector3.MoveTowards(currentPosition, position, maxDistance);
            Quaternion rotationA = Quaternion.RotateTowards(currentRotation, rotation, maxDistance);

            CameraSegment newSegment = new CameraSegment();
            newSegment.returnPoint = returnPoint;
            newSegment.positionA = startPosition;
            newSegment.positionB = currentPosition;
            newSegment.positionC = positionA;
            newSegment.rotationA = startRotation;
            newSegment.rotationB = currentRotation;
            newSegment.rotationC = rotationA;
            newSegment.length = maxDistance * 2.0f;
            cameraAnimationSegments.Add(newSegment);


            Vector3 positionB = Vector3.MoveTowards(position, currentPosition, maxDistance);
            Quaternion rotationB = Quaternion.RotateTowards(rotation, currentRotation, maxDistance);

            float newDistance = Vector3.Distance(positionA, positionB);

            newSegment = new CameraSegment();
            newSegment.positionA = positionA;
            newSegment.positionB = Vector3.Lerp(positionA, positionB, 0.5f);
            newSegment.positionC = positionB;
            newSegment.rotationA = rotationA;
            newSegment.rotationB = Quaternion.Lerp(rotationA, rotationB, 0.5f);
            newSegment.rotationC = rotationB;
            newSegment.length = newDistance;
            cameraAnimationSegments.Add(newSegment);

            newSegment = new CameraSegment();
            newSegment.positionA = positionB;
            newSegment.positionB = Vector3.Lerp(positionB, position, 0.5f);
            newSegment.positionC = position;
            newSegment.rotationA = rotationB;
            newSegment.rotationB = Quaternion.Lerp(rotationB, rotation, 0.5f);
            newSegment.rotationC = rotation;
            newSegment.length = maxDistance * 2.0f;
            cameraAnimationSegments.Add(newSegment);
        }
    }

    /// <summary>
    /// Single-waypoint form. A null via means the camera goes straight to the target.
    /// </summary>
    public static void pushCamera(Element cameraElement, Element via = null, float speed = 1.0f, bool inheritAxisAngle = false, bool removeLoops = false, float axisAngleOverride = float.NaN)
    {
        pushCamera(cameraElement, via == null ? new Element[0] : new Element[] { via }, speed, inheritAxisAngle, false, removeLoops, axisAngleOverride);
    }
    

    /// <summary>
    /// Only counts the request. Update performs the pop once no transition is running and the stack
    /// is above the lock.
    /// </summary>
    public static void popCamera()
    {
        cameraSignalPop++;
    }

    /// <summary>
    /// Drops the top entry at once without moving the view, then queues a push to the new camera
    /// from wherever the view is.
    /// </summary>
    public static void replaceCamera(Element cameraElement, Element via = null, float speed = 1.0f)
    {
        cameraStack.RemoveAt(cameraStack.Count - 1);
        pushCamera(cameraElement, via, speed);
    }

    /// <summary>
    /// Maps 0..1 onto the frame list and blends the two nearest frames. With 5 frames, 0.6 gives
    /// index 2.4, so frames 2 and 3 are blended at 0.4. At 1.0 the last frame is used with itself.
    /// </summary>
    private static ObjectFrame sampleFrame(ObjectFrame[] frames, float samplePosition)
    {
        float t = Mathf.Clamp01(samplePosition);
        float floatIndexSample = (frames.Length - 1) * t;
        int firstIndexSample = (int)floatIndexSample + 1 >= frames.Length ? frames.Length - 1 : (int)floatIndexSample;
        int secondIndexSample = firstIndexSample + 1 >= frames.Length ? firstIndexSample : firstIndexSample + 1;
        float sampleT = floatIndexSample - firstIndexSample;
        return new ObjectFrame()
        {
            position = Vector3.Lerp(frames[firstIndexSample].position, frames[secondIndexSample].position, sampleT),
            rotation = Quaternion.Lerp(frames[firstIndexSample].rotation, frames[secondIndexSample].rotation, sampleT),
            scale = Vector3.Lerp(frames[firstIndexSample].scale, frames[secondIndexSample].scale, sampleT)   
        };
    }

    /// <summary>
    /// Sets the rotation axis and repeat mode, passes the bounds to LevelBase, and returns the
    /// element for chaining.
    /// </summary>
    public static Element setElementAxis(Element element, Vector3 axis, RepeatMode repeatMode = RepeatMode.Repeat, float min = float.NaN, float max = float.NaN)
    {
        element.axis = axis;
        element.repeatMode = repeatMode;
        LevelBase.boundsSet(element, min, max);
        return element;
    }
    
    /// <summary>
    /// The name is a dot path such as "parent.child". It is matched against level instance names
    /// and then resolved in the scene hierarchy one segment at a time. A missing object or child
    /// logs a warning and returns null without using a slot in elements.
    /// </summary>
    public static Element registerElement(string name)
    {
        Element element = new Element();
        element.cameraType = CameraType.Fixed;
        element.visible = true;
        element.usable = true;
        element.paused = false;
        element.axis = Vector3.zero;

        element.name = name;
        foreach (Instance instance in levelContainer.levelData.instances)
        {
            string instanceName = (instance.parent == string.Empty) ? instance.identifier : instance.parent + "." + instance.identifier;
            if (instanceName == name) {
                element.instance = instance;
                break;
            }
        }
        // A "break" tag makes the element breakable, gives it the jar-break sound and counts it
        // toward the level's breakables. An "fw" tag stores the name that hit tests forward to.
        foreach (Tag tag in element.instance.tags)
        {
            if (tag.name == "break")
            {
                element.breakable = true;
                element.soundActivate = new Sound(AudioLib.jarBreak, false, 80.0f, 200.0f, 1.0f);
                numBreakablesOnLevel++;
            }
            if (tag.name == "fw")
            {
                element.forwardId = tag.properties[0];
            }
        }
        string[] path = name.Split('.');
        element.gameObject = GameObject.Find(path[0]);
        if (element.gameObject == null)
        {
            Debug.LogWarning("Trying to register element with bad name: " + name);
            return null;
        }
        for (int i = 1; i < path.Length; i++)
        {
            Transform childTransform = element.gameObject.transform.Find(path[i]);
            if (childTransform == null)
            {
                Debug.LogWarning("Trying to register element with bad name: " + name);
                return null;
            }
            element.gameObject = childTransform.gameObject;
        }
        // The ElementReference component is how raycast hits map a collider back to its element.
        element.gameObject.AddComponent<ElementReference>().reference = element;
        
        // The original local rotation and scale are kept as the base that axis rotation and laser
        // billboarding start from.
        element.originalLocalRotation = element.gameObject.transform.localRotation;
        element.originalLocalScale = element.gameObject.transform.localScale;
        
        // The elements array holds at most 1024 elements.
        elements[elementCount++] = element;

        return element;
    }

    /// <summary>
    /// True once for each change of the current value. Copying current into displayed makes the
    /// next call false until current changes again.
    /// </summary>
    private static bool tryToMarkAsChange(ConstraintState state)
    {
        bool hasChanged = state.displayed != state.current;
        state.displayed = state.current;
        return hasChanged;
    }
    
    /// <summary>
    /// With no axis, the element's keyframes are sampled at current, which runs from 0 to 1, and
    /// only position and rotation are applied. With an axis, current counts full turns from the
    /// original rotation, so 0.25 rotates 90 degrees.
    /// </summary>
    public static void forceDisplayElementSync(Element element)
    {
        if (element.axis == Vector3.zero)
        {
            if (element.instance.frames.Length > 0)
            {
                ObjectFrame frame = sampleFrame(element.instance.frames, element.current);
                element.gameObject.transform.localPosition = frame.position;
                element.gameObject.transform.localRotation = frame.rotation;
            }
        }
        else
        {
            element.gameObject.transform.localRotation = element.originalLocalRotation * Quaternion.AngleAxis(element.current * 360, element.axis);
        }
    }

    /// <summary>
    /// Recomputes the flags for every element from focusObject and hitObject, so at most one
    /// element holds each flag.
    /// </summary>
    private static void syncFocusedState()
    {
        for (int i = 0; i < elementCount; i++)
        {
            elements[i].focused = elements[i] == focusObject;
            elements[i].hit = elements[i] == hitObject;
        }
    }
    
    /// <summary>
    /// Reused buffers. A single cast reports at most 100 hits.
    /// </summary>
    private static RaycastHitComparer raycastHitComparer = new RaycastHitComparer();
    private static List<RaycastHit> staticFilteredList = new List<RaycastHit>(100);
    private static RaycastHit[] sharedHits = new RaycastHit[100];

    /// <summary>
    /// Keeps hits on usable, visible elements that share at least one group id with the current
    /// camera, in the order they were given. Returns a new array, while the shared list is reused.
    /// </summary>
    private static RaycastHit[] filterActive(RaycastHit[] hits, int hitCount, int[] cameraGroupIds)
    {
        staticFilteredList.Clear();
        for (int i = 0; i < hitCount; i++)
        {
            RaycastHit thisHit = hits[i];
            ElementReference elementReference = thisHit.collider.gameObject.GetComponent<ElementReference>();
            if (elementReference == null || elementReference.reference == null)
            {
                continue;
            }
            Element element = elementReference.reference;
            if (!element.usable || !element.visible)
            {
                continue;
            }
            bool matched = false;
            foreach (int searchId in cameraGroupIds)
            {
                foreach (int elemId in element.instance.groups)
                {
                    if (searchId == elemId)
                    {
                        staticFilteredList.Add(thisHit);
                        matched = true;
                        break;
                    }
                }
                if (matched)
                {
                    break;
                }
            }
        }
        return staticFilteredList.ToArray();
    }

    //fake focus traveling objects
    public static void FakeFocusAllObjects()
    {
        DeleteFakeFocusedObjects();
        
        for (int i = 0; i < elementCount; i++)
        {
            if (!elements[i].usable || !elements[i].visible) continue;
            bool matched = false;
            foreach (int searchId in cameraStack[cameraStack.Count - 1].reference.instance.groups)
            {
                foreach (int elemId in elements[i].instance.groups)
                {
                    if (searchId == elemId)
                    {
                        GameObject clone = null;
                        if (elements[i].gameObject.GetComponent<MeshRenderer>()) {
                            clone = GameObject.Instantiate(elements[i].gameObject);
                            clone.transform.SetParent(elements[i].gameObject.transform.parent);
                            clone.transform.position = elements[i].gameObject.transform.position;
                            clone.transform.rotation = elements[i].gameObject.transform.rotation;
                            clone.transform.localScale = elements[i].gameObject.transform.localScale + new Vector3(0.01f, 0.01f, 0.01f);
                        } else if (Vector3.Distance(elements[i].gameObject.transform.position, mainCamera.transform.position) > 5f) {
                            clone = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                            clone.transform.position = elements[i].gameObject.transform.position;
                            clone.transform.localScale += new Vector3(1f, 1f, 1f);
                        }

                        if (clone) {
                            Renderer cloneRenderer = clone.gameObject.GetComponent<Renderer>();
                            if (cloneRenderer) {
                                cloneRenderer.material = fakeFocusMaterial;
                            }
                            clonedObjects.Add(clone);
                        }
                        
                        matched = true;
                        break;
                    }
                }
                if (matched)
                {
                    break;
                }
            }
        }
    }

    [SerializeField] private Material fakeFocusMaterialRef;
    private static Material fakeFocusMaterial;
    private static List<GameObject> clonedObjects = new List<GameObject>();

    /// <summary>
    /// Destroys every highlight clone and empties the list.
    /// </summary>
    public static void DeleteFakeFocusedObjects()
    {
        for (int i = 0; i < clonedObjects.Count; ++i)
        {
            UnityEngine.Object.DestroyObject(clonedObjects[i]);
        }
        clonedObjects.Clear();
    }
    
    public static bool isFakeFocusMode = false;

    /// <summary>
    /// Casts a ray that ignores the ItemSlot and Item layers, and falls back to a 0.5-radius sphere
    /// cast when the ray finds no eligible element. The nearest eligible hit becomes hitObject.
    /// </summary>
    private static void syncHitObject(Ray ray)
    {
        if (cameraStack.Count > 0)
        {
            Element cameraGuide = cameraStack[cameraStack.Count - 1].reference;

            int layerMask = ~(1 << LayerMask.NameToLayer("ItemSlot") | 1 << LayerMask.NameToLayer("Item"));

            int hitCount = Physics.RaycastNonAlloc(ray, sharedHits, Mathf.Infinity, layerMask, QueryTriggerInteraction.Collide);
            RaycastHit[] hits = filterActive(sharedHits, hitCount, cameraGuide.instance.groups);
            if (hits.Length == 0)
            {
                hitCount = Physics.SphereCastNonAlloc(ray, 0.5f, sharedHits, Mathf.Infinity, layerMask, QueryTriggerInteraction.Collide);
                hits = filterActive(sharedHits, hitCount, cameraGuide.instance.groups);
            }
            Array.Sort(hits, raycastHitComparer);
            if (hits.Length > 0)
            {
                hitObject = hits[0].collider.gameObject.GetComponent<ElementReference>().reference;
            }
            else
            {
                hitObject = null;
            }
        }
        else
        {
            hitObject = null;
        }
        // An element with a forward id hands the hit to the element whose last name segment
        // matches. The search stops at the first match, and the hit moves only when that target is
        // usable and visible.
        if (hitObject != null && hitObject.forwardId != string.Empty)
        {
            for (int j = 0; j < elementCount; j++)
            {
                string[] path = elements[j].name.Split('.');
                if (hitObject.forwardId == path[path.Length - 1])
                {
                    if (elements[j].usable && elements[j].visible)
                    {
                        hitObject = elements[j];
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// During test playback the pointer is the recorded viewport point of the current substep,
    /// converted to screen space.
    /// </summary>
    private Vector3 customMouseInput()
    {
        if (TestRecorder.isPlayback)
        {
            return mainCamera.ViewportToScreenPoint(TestRecorder.currentStep.stepClickLocations[currentSubstepNum]);
        }
        else
        {
            return Input.mousePosition;
        }
    }

    /// <summary>
    /// One save file per level id, stored in the app's persistent data folder.
    /// </summary>
    public static bool levelSaveExists(int levelIndex)
    {
        string filename = System.IO.Path.Combine(Application.persistentDataPath, "Faraway-LevelId" + levelIndex + ".save");
        return File.Exists(filename);
    }

    /// <summary>
    /// Delete errors are caught and only logged.
    /// </summary>
    public static void eraseLevelSave(int levelIndex)
    {
        string filename = System.IO.Path.Combine(Application.persistentDataPath, "Faraway-LevelId" + levelIndex + ".save");
        try
        {
            File.Delete(filename);
        }
        catch
        {
            Debug.Log("File delete failed: " + filename);
        }
    }
    
    /// <summary>
    /// Sets the floor to the current stack depth plus queued pushes, so back stops at the camera
    /// those pushes reach. Stack 2 with 1 queued gives 3. Pending pops are cancelled.
    /// </summary>
    public static void limitCameraStackFromHere()
    {
        cameraStackLockIndex = cameraStack.Count + cameraSignalPush.Count;
        cameraSignalPop = 0;
    }
    
    /// <summary>
    /// Same as the version above, minus offset, so offset 1 lets back return one camera further.
    /// </summary>
    public static void limitCameraStackFromHere(int offset)
    {
        cameraStackLockIndex = cameraStack.Count + cameraSignalPush.Count - offset;
        cameraSignalPop = 0;
    }
    
    /// <summary>
    /// Restores the default floor, which keeps only the first camera.
    /// </summary>
    public static void unlockCameraStackLimit()
    {
        cameraStackLockIndex = 1;
    }
    
    /// <summary>
    /// FileMode.Create replaces any earlier file. The player save is flushed too. The method
    /// returns true whenever no exception is thrown.
    /// </summary>
    public bool saveLevel()
    {
        string filename = System.IO.Path.Combine(Application.persistentDataPath, "Faraway-LevelId" + levelContainer.levelId + ".save");
        Debug.Log("Saving file: " + filename);
        using (var writer = new BinaryWriter(File.Open(filename, FileMode.Create)))
        {
            writeLevelSave(writer, levelContainer.levelId);
        }
        PlayerSave.flush();
        return true;
    }
    
    /// <summary>
    /// On a successful read the view snaps to the restored target's last via point, pending camera
    /// requests are dropped, and the clock is pushed past the transition length so the move counts
    /// as finished. A failed read returns before any of this.
    /// </summary>
    private void loadLevel()
    {
        string filename = System.IO.Path.Combine(Application.persistentDataPath, "Faraway-LevelId" + levelContainer.levelId + ".save");
        if (File.Exists(filename))
        {
            using (var reader = new BinaryReader(File.Open(filename, FileMode.Open)))
            {
                if (!readLevelSave(reader, levelContainer.levelId))
                {
                    return;
                }
            }
            invalidateLaserCache();
            // Marks the opening as done so the fly-in does not replay over the restored camera.
            firstCameraPush = FirstCameraPushState.Played;
            movementSound = null;
            transform.rotation = escapeCamera.reference.gameObject.transform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f);
            transform.localPosition = escapeCamera.via[escapeCamera.via.Length - 1].gameObject.transform.position;
            cameraSignalPop = 0;
            cameraSignalPush.Clear();
            cameraTransitionStartTimer = -1.0f;
            currentTime = 1000.0f;
            
            // Uses the same formula as LevelTime.time in Update. Update uses it to ease the view
            // forward from 2 units back over 0.75 s.
            loadShowOffTime = Time.time - levelStartTimestamp + levelElapsedTime;
            levelAlreadyCompleted = false;
        }
        else
        {
            Debug.Log("Save file not found: " + filename);
        }
    }
    
    /// <summary>
    /// True means LateUpdate tries one load after the first frame. Start clears it for levels that
    /// never restore.
    /// </summary>
    private bool loadLevelSignal = true;
    private float loadShowOffTime = -1.0f;
    
    private void LateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.U))
        {
            saveLevel();
        }
        if (Input.GetKeyDown(KeyCode.I))
        {
            loadLevel();
        }
        if (loadLevelSignal)
        {
            loadLevelSignal = false;
            loadLevel();
        }
    }

    /// <summary>
    /// Adds the distance between the points to a tenth of the angle between the rotations, with a
    /// minimum of 0.1. 3 units and 90 degrees give 12. The minimum keeps the via normalisation in
    /// Update from dividing by zero.
    /// </summary>
    private static float calculateCameraKeyframeDistance(Vector3 aPosition, Quaternion aRotation, Vector3 bPosition, Quaternion bRotation)
    {
        return Mathf.Max(0.1f, Vector3.Distance(aPosition, bPosition) + Mathf.Abs(Quaternion.Angle(aRotation, bRotation)) * 0.1f);
    }

    /// <summary>
    /// Runs once per frame in this order: clock, slot shake, next-level routing, fades, pointer and
    /// UI raycasts, slot layout, note flight, press/hold/release handling, element sync and lasers,
    /// action shot, camera requests and transition, item layout, camera pose, the level Update
    /// event, hints and UI toggles, field of view, and walkthrough.
    /// </summary>
    void Update()
    {
        // Level time counts from this scene's start plus any restored elapsed time.
        LevelTime.time = Time.time - levelStartTimestamp + levelElapsedTime;
        LevelTime.deltaTime = Time.deltaTime;

        // Slot shake after a full-inventory pickup. Each slot is 0.1 ahead in phase, so slot 1 at
        // progress 0.4 has sin(π × 0.5) = 1, reaching scale 1.5 and 15 degrees of yaw. After one
        // second the anchors are reset.
        if (LevelBase.timerActive(shakeItemsTimestamp))
        {
            float shakeProgress = Mathf.Min(1.0f, LevelBase.timeElapsedTimer(shakeItemsTimestamp));
            for (int i = 0; i < inventory.Length; i++)
            {
                Item item = inventory[i];
                if (item != null)
                {
                    item.gameObject.transform.parent.localScale = Vector3.one * (Mathf.Sin(Mathf.Min(Mathf.PI, Mathf.PI * (shakeProgress + i * 0.1f))) * 0.5f + 1.0f);
                    float wobble = Mathf.Sin(Mathf.Min(Mathf.PI, Mathf.PI * (shakeProgress + i * 0.1f))) * 0.5f;
                    item.gameObject.transform.parent.localRotation = Quaternion.Euler(0.0f, wobble * 30.0f, 0.0f);
                }
            }
            if (LevelBase.waitForTimer(ref shakeItemsTimestamp, 1.0f, true))
            {
                shakeItemsTimestamp = -1.0f;
                for (int i = 0; i < inventory.Length; i++)
                {
                    Item item = inventory[i];
                    if (item != null)
                    {
                        item.gameObject.transform.parent.localScale = Vector3.one;
                        item.gameObject.transform.parent.localRotation = Quaternion.identity;
                    }
                }
            }
        }

        GameServices.update();
        PlayerSave.current.playTime += Time.deltaTime;
        timeSinceLastStep += Time.deltaTime;
        AudioPlayer.update();

        bool hideGameplayUI = false;
        string exitScene = "MainMenu";
        int nextLevelId = -1;
        // The chapter's 18th level routes to level 63, and level 63 exits to the Outro scene. Any
        // other level advances only when the next index is at most 17 and inside the unlocked
        // count: 6, or 9 once levels 6 to 9 unlock, unless the game is fully unlocked.
        if (!levelAlreadyCompleted)
        {
            int lastChapterLevel = Menu.levelMapping[2][17];
            if (levelContainer.levelId == lastChapterLevel)
            {
                nextLevelId = 63;
            }
            else if (levelContainer.levelId == 63)
            {
                exitScene = "Outro";
            }
            else
            {
                int nextLevelIndex = Menu.getLevelIndex(levelContainer.levelId) + 1;
                bool hasNextLevel = nextLevelIndex <= 17;
                int unlockedLevels = PlayerSave.current.areLevels6to9Unlocked() ? 9 : 6;
                if (hasNextLevel && (nextLevelIndex < unlockedLevels || PlayerSave.current.gameUnlocked))
                {
                    nextLevelId = Menu.levelMapping[2][nextLevelIndex];
                }
            }
        }
        else
        {
            int lastChapterLevel = Menu.levelMapping[2][17];
            if (levelContainer.levelId == lastChapterLevel)
            {
                nextLevelId = 63;
            }
            else if (levelContainer.levelId == 63)
            {
                exitScene = "Outro";
            }
        }

        // The fade-in runs from full white to clear over about 1.33 s (1 / 0.75).
        float fadeIn = Mathf.Clamp01(1.0f - (Time.time - levelStartTimestamp) * 0.75f);
        if (fadeIn <= 0.0f)
        {
            // After finishLevel the overlay fades in over about 0.83 s. The loading ellipses
            // appear 1.2 s after the end, and only when a next level is set.
            float fadeOut = levelEndTimestamp < 0.0f ? 0.0f : Mathf.Clamp01((LevelTime.time - levelEndTimestamp) * 1.2f);
            if (fadeOut <= 0.0f)
            {
                InGameUI.screenOverlay.gameObject.SetActive(false);
                InGameUI.screenOverlay.raycastTarget = false;
            }
            else
            {
                InGameUI.screenOverlay.gameObject.SetActive(true);
                if (nextLevelId != -1 && LevelTime.time - levelEndTimestamp > 1.2f)
                {
                    float ellipsesAlpha = Mathf.Clamp01((LevelTime.time - levelEndTimestamp - 1.2f) * 1.2f);
                    InGameUI.loadingEllipses.color = new Color(1.0f, 1.0f, 1.0f, ellipsesAlpha);
                    InGameUI.loadingEllipses.gameObject.SetActive(true);
                }
                InGameUI.screenOverlay.color = new Color(0.85f, 1.0f, 1.0f, fadeOut);
                // The overlay blocks raycasts only while fading out.
                InGameUI.screenOverlay.raycastTarget = true;
            }
        }
        else
        {
            InGameUI.screenOverlay.gameObject.SetActive(true);
            InGameUI.screenOverlay.color = new Color(1.0f, 1.0f, 1.0f, fadeIn);
            InGameUI.screenOverlay.raycastTarget = false;
        }

        // Any non-zero ending overlay value shows the ending overlay and hides the note
        // background.
        if (faraway3endingOverlay != 0.0f)
        {
            InGameUI.screenOverlayEnding.gameObject.SetActive(true);
            InGameUI.screenOverlayEnding.color = new Color(1.0f, 1.0f, 1.0f, faraway3endingOverlay);
            InGameUI.noteOverlayBackground.SetActive(false);
        }
        else
        {
            InGameUI.screenOverlayEnding.gameObject.SetActive(false);
            InGameUI.noteOverlayBackground.SetActive(true);
        }

        // Two seconds after the end this level's save is erased. Level 63 is always loaded through
        // the Ads scene, and another next level is loaded that way only when it has no save of its
        // own. Otherwise the exit scene loads.
        if (LevelTime.time - levelEndTimestamp > 2.0f && levelEndTimestamp > 0.0f)
        {
            if (levelSaveExists(levelContainer.levelId))
            {
                eraseLevelSave(levelContainer.levelId);
            }
            if (nextLevelId == 63)
            {
                ShowAdAndLoadLevel.levelToLoad = nextLevelId;
                UnityEngine.SceneManagement.SceneManager.LoadScene("Ads");
            }
            else if (nextLevelId != -1 && !levelSaveExists(nextLevelId))
            {
                ShowAdAndLoadLevel.levelToLoad = nextLevelId;
                UnityEngine.SceneManagement.SceneManager.LoadScene("Ads");
            }
            else
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(exitScene);
            }
        }

        // Any UI hit under the pointer counts as pointer over UI, which sends presses to the slots
        // instead of the world.
        PointerEventData pointerData = new PointerEventData(EventSystem.current);
        pointerData.position = new Vector2(customMouseInput().x, customMouseInput().y);
        List<RaycastResult> uiHits = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, uiHits);
        bool pointerOverUI = uiHits.Count > 0;

        // The camera is busy during the opening hold, or while a transition is still more than 50
        // units from its target.
        float transitionDistance = escapeCamera.reference == null ? 0.0f : Vector3.Distance(escapeCamera.via[escapeCamera.via.Length - 1].gameObject.transform.position, transform.localPosition);
        bool cameraBusy = cameraTransitionStartTimer >= 0.0f || (cameraInTransition && transitionDistance > 50.0f);
        bool overlayActive = actionCamera != null || WalkthroughSystem.isPlaying() || activeNote != null || InGameUI.note.gameObject.activeSelf;
        bool inputDisabled = cameraBusy || overlayActive;

        // A hit on the screen quad gives the drag coordinate: the local hit point times 40. A miss
        // leaves it at zero.
        Ray ray = GetComponent<Camera>().ScreenPointToRay(customMouseInput());
        Vector3 screenPosition = Vector3.zero;
        Vector3 screenQuadHitPoint = Vector3.zero;
        RaycastHit hitInfo = new RaycastHit();
        int screenQuadMask = 1 << LayerMask.NameToLayer("ScreenQuad");
        if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, screenQuadMask, QueryTriggerInteraction.Collide))
        {
            screenQuadHitPoint = hitInfo.point;
            screenPosition = screenQuad.transform.InverseTransformPoint(hitInfo.point) * 40.0f;
        }

        // The slot layout is redone only when the canvas size or the item camera's field of view
        // changes. Each UI slot's screen point is cast onto the screen quad, and both anchor sets
        // move there.
        if (lastSize != InGameUI.canvas.GetComponent<RectTransform>().rect || lastFov != itemCamera.GetComponent<Camera>().fieldOfView)
        {
            Canvas.ForceUpdateCanvases();
            lastSize = InGameUI.canvas.GetComponent<RectTransform>().rect;
            lastFov = itemCamera.GetComponent<Camera>().fieldOfView;
            for (int i = 0; i < inventorySlotPositions.Length; i++)
            {
                Vector2 slotScreenPoint = RectTransformUtility.WorldToScreenPoint(InGameUI.canvas.GetComponent<Canvas>().worldCamera, InGameUI.slots[i].GetComponent<RectTransform>().position);
                Ray slotRay = GetComponent<Camera>().ScreenPointToRay(slotScreenPoint);
                if (Physics.Raycast(slotRay, out hitInfo, Mathf.Infinity, screenQuadMask, QueryTriggerInteraction.Collide))
                {
                    inventorySlotPositions[i].transform.position = hitInfo.point;
                    inventorySlotPositionsWalkthrough[i].transform.position = hitInfo.point;
                }
            }
        }

        // Highlighted slots fade toward full alpha and spin at 30 degrees per second. The others
        // fade toward 0.4 alpha at 5 per second.
        for (int i = 0; i < InGameUI.slots.Length; i++)
        {
            bool slotHighlighted = selectedItemIndex == i || walkthroughSelectedItem == i;
            Image slotImage = InGameUI.slots[i].GetComponent<Image>();
            slotImage.color = new Color(1.0f, 1.0f, 1.0f, Mathf.MoveTowards(slotImage.color.a, slotHighlighted ? 1.0f : 0.4f, Time.deltaTime * 5.0f));
            InGameUI.slots[i].GetComponent<RectTransform>().localRotation = slotHighlighted ? Quaternion.Euler(0.0f, 0.0f, -LevelTime.time * 30.0f) : Quaternion.identity;

            Image walkthroughSlotImage = InGameUI.slotsWalkthrough[i].GetComponent<Image>();
            walkthroughSlotImage.color = new Color(1.0f, 1.0f, 1.0f, Mathf.MoveTowards(walkthroughSlotImage.color.a, walkthroughSelectedItem == i ? 1.0f : 0.4f, Time.deltaTime * 5.0f));
            InGameUI.slotsWalkthrough[i].GetComponent<RectTransform>().localRotation = walkthroughSelectedItem == i ? Quaternion.Euler(0.0f, 0.0f, -LevelTime.time * 30.0f) : Quaternion.identity;
        }

        if (InGameUI.note.gameObject.activeSelf)
        {
            hideGameplayUI = true;
        }

        // The note reaches the screen quad pose at half a second (time × 2 reaches 1). After one
        // second it is hidden and released.
        if (activeNote != null)
        {
            hideGameplayUI = true;
            InGameUI.gameplay.GetComponent<CanvasGroup>().alpha = Mathf.MoveTowards(InGameUI.gameplay.GetComponent<CanvasGroup>().alpha, 0.0f, Time.deltaTime * 5.0f);
            float noteTime = LevelTime.time - activeNoteTimestamp;
            activeNote.gameObject.transform.position = Vector3.Lerp(activeNotePosition, screenQuad.transform.position, noteTime * 2.0f);
            activeNote.gameObject.transform.localScale = Vector3.Lerp(activeNoteScale, activeNoteScaleTarget, noteTime * 2.0f);
            activeNote.gameObject.transform.rotation = Quaternion.Slerp(activeNoteRotation, Quaternion.LookRotation(-screenQuad.transform.forward), noteTime * 2.0f);
            if (noteTime > 1.0f)
            {
                activeNote.visible = false;
                activeNote = null;
            }
        }

        FingerState fingerState = FingerState.None;

        // A middle click logs the name of the element under the pointer.
        if (Input.GetMouseButtonDown(2))
        {
            syncHitObject(ray);
            if (hitObject != null)
            {
                Debug.Log(hitObject.gameObject.name);
            }
        }

        // Each new press, real or replayed, gets a new id. Hold and release are only reported for
        // the press recorded in downClickId, so a press that began while input was blocked never
        // turns into a drag.
        if (Input.GetMouseButtonDown(0) || (TestRecorder.isPlayback && timeSinceLastStep >= TestRecorder.currentStep.delay && !isDragStep && stepDone))
        {
            currentClickId++;
        }

        // During playback a note left open while input is blocked is closed through its button,
        // and the recorder moves to the next step.
        if (TestRecorder.isPlayback && inputDisabled && timeSinceLastStep >= TestRecorder.currentStep.delay && InGameUI.note.isActiveAndEnabled)
        {
            timeSinceLastStep = 0.0f;
            PointerEventData notePointer = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(InGameUI.noteButton, notePointer, ExecuteEvents.submitHandler);
            TestRecorder.PrepareNextStep();
        }

        // On press, the view's hit is found and drag tracking resets. Over the UI, slots toggle
        // the selection in single-click mode or start a drag otherwise. The placeholder element
        // then becomes the focus, which keeps camera rotation off for UI presses.
        if (GetMouseButtonDown0(overlayActive))
        {
            downClickId = currentClickId;
            dispatchedDragEnd = false;
            lastDrag = new Vector3(-1, -1, -1);
            syncHitObject(ray);
            draggingItemIndex = -1;
            if (pointerOverUI)
            {
                foreach (RaycastResult result in uiHits)
                {
                    int slotIndex = Array.IndexOf(InGameUI.slots, result.gameObject);
                    if (slotIndex != -1 && inventory[slotIndex] != null)
                    {
                        if (inventoryMode == (int)InventoryMode.SingleClick)
                        {
                            if (selectedItemIndex == slotIndex)
                            {
                                selectedItemIndex = -1;
                                AudioPlayer.play2D(new Sound(AudioLib.itemDeselect, false, 50.0f, 70.0f, 1.0f));
                            }
                            else
                            {
                                selectedItemIndex = slotIndex;
                                AudioPlayer.play2D(new Sound(AudioLib.itemSelect, false, 50.0f, 70.0f, 1.0f));
                            }
                        }
                        else
                        {
                            draggingItemIndex = slotIndex;
                        }
                    }
                }
                if (inventoryMode == (int)InventoryMode.SingleClick)
                {
                    focusObject = fakeGuiElement;
                }
                else if (draggingItemIndex == -1)
                {
                    focusObject = fakeGuiElement;
                }
            }
            else
            {
                focusObject = hitObject;
            }
            syncFocusedState();
            downPosition = screenPosition;
            differenceFrame = Vector3.zero;
            difference = Vector3.zero;
            differenceDistance = 0.0f;
            fingerState = FingerState.Down;
            // The grab sound plays once per press, and not again while it is still playing.
            if (focusObject != null && focusObject.soundGrab != null && !focusObject.soundGrab.isPlaying())
            {
                AudioPlayer.play(focusObject.soundGrab);
            }
        }
        else if (GetMouseButton0(overlayActive))
        {
            dispatchedDragEnd = false;
            differenceFrame = downPosition - difference - screenPosition;
            differenceDistance += differenceFrame.magnitude;
            if (customMouseInput() != lastDrag)
            {
                difference = downPosition - screenPosition;
                lastDrag = customMouseInput();
            }
            processEvent(InteractionEventType.Drag);
            fingerState = FingerState.Moving;
        }
        else if (GetMouseButtonUp0(overlayActive))
        {
            // While a transition runs, back stays active only if no pop is pending.
            backButtonActiveCurrent = (cameraStack.Count > cameraStackLockIndex || canBeRecentered()) && actionCamera == null && (!cameraInTransition || cameraSignalPop == 0);
            dispatchedDragEnd = true;
            lastDrag = new Vector3(-1, -1, -1);
            if (inventoryMode != (int)InventoryMode.SingleClick || focusObject != fakeGuiElement)
            {
                syncHitObject(ray);
                syncFocusedState();
            }
            int releasedItemIndex = draggingItemIndex;
            Item releasedItem = releasedItemIndex != -1 ? inventory[releasedItemIndex] : null;
            difference = downPosition - screenPosition;
            differenceFrame = Vector3.zero;
            if (differenceDistance < 1.75f)
            {
                processEvent(InteractionEventType.Up);
            }
            processEvent(InteractionEventType.DragEnd);
            if (focusObject != null)
            {
                if (focusObject.soundSlide != null && focusObject.soundSlide.isPlaying())
                {
                    focusObject.soundSlide.source.Stop();
                    focusObject.soundSlide.source.mute = false;
                }
                if (focusObject.soundRelease != null && !focusObject.soundRelease.isPlaying())
                {
                    AudioPlayer.play(focusObject.soundRelease);
                }
            }
            // If the item is still in its slot after the level handled the release, its pose
            // becomes the new origin and its pickup time resets, so it animates back into place.
            if (releasedItem != null && inventory[releasedItemIndex] == releasedItem)
            {
                releasedItem.pickupTimestamp = LevelTime.time;
                releasedItem.originalPosition = releasedItem.gameObject.transform.localPosition;
                releasedItem.originalRotation = releasedItem.gameObject.transform.localRotation;
                releasedItem.originalScale = releasedItem.gameObject.transform.localScale;
            }
            draggingItemIndex = -1;
            hitObject = null;
            focusObject = null;
            syncFocusedState();
            cameraMovementActive = false;
            fingerState = FingerState.Up;
        }
        else
        {
            backButtonActiveCurrent = (cameraStack.Count > cameraStackLockIndex || canBeRecentered()) && actionCamera == null && !cameraInTransition;
            if (focusObject != null && differenceDistance < 1.75f)
            {
                processEvent(InteractionEventType.Up);
            }
            if (!dispatchedDragEnd)
            {
                processEvent(InteractionEventType.DragEnd);
                dispatchedDragEnd = true;
            }
            if (focusObject != null)
            {
                if (focusObject.soundSlide != null && focusObject.soundSlide.isPlaying())
                {
                    focusObject.soundSlide.source.Stop();
                }
                if (focusObject.soundRelease != null && !focusObject.soundRelease.isPlaying())
                {
                    AudioPlayer.play(focusObject.soundRelease);
                }
            }
            lastDrag = new Vector3(-1, -1, -1);
            difference = Vector3.zero;
            differenceFrame = Vector3.zero;
            differenceDistance = 0.0f;
            draggingItemIndex = -1;
            hitObject = null;
            focusObject = null;
            syncFocusedState();
            cameraMovementActive = false;
        }

        // For each element the visible flag drives SetActive. Becoming visible plays the
        // activation sound, and usable elements keep their loop sound going.
        for (int i = 0; i < elementCount; i++)
        {
            Element element = elements[i];
            if (element.visible != element.gameObject.activeSelf)
            {
                element.gameObject.SetActive(element.visible);
                if (element.visible && element.soundActivate != null && !element.soundActivate.isPlaying())
                {
                    AudioPlayer.play(element.soundActivate);
                }
            }
            if (element.usable && element.soundLoop != null && !element.soundLoop.isPlaying())
            {
                AudioPlayer.play(element.soundLoop);
            }
            // slideStoppedTime records the last frame the value changed, and slideStartedTime the
            // last frame it did not.
            if (tryToMarkAsChange(element))
            {
                forceDisplayElementSync(element);
                element.slideStoppedTime = LevelTime.time;
            }
            else
            {
                element.slideStartedTime = LevelTime.time;
            }
            if (element.soundSlide != null)
            {
                Sound slideSound = element.soundSlide;
                AudioSource slideSource = slideSound.source;
                // The slide sound fades out 0.1 s after the last change, and fades in once the
                // value has changed for more than 0.01 s in a row.
                if (element.slideStoppedTime > 0.0f && LevelTime.time - element.slideStoppedTime > 0.1f)
                {
                    slideSource.volume = Mathf.MoveTowards(slideSource.volume, 0.0f, Time.deltaTime * 2.0f);
                }
                else if (element.slideStartedTime >= 0.0f && LevelTime.time - element.slideStartedTime > 0.01f)
                {
                    int clipIndex = slideSound.clipIndex >= 0 ? slideSound.clipIndex : 0;
                    float maxVolume = AudioPlayer.getSoundMaxVolume(slideSound, clipIndex);
                    slideSource.volume = Mathf.MoveTowards(slideSource.volume, maxVolume, Time.deltaTime * 10.0f);
                }
                if (!slideSource.isPlaying && slideSource.volume > 0.0f)
                {
                    AudioPlayer.play(slideSound);
                }
            }
            LevelBase.stateAnimate01(element, true);
            // Elements with a laser length above 10 are lasers. Each frame the beam turns about
            // its local x-axis toward the camera. It is raycast again only when its position plus
            // direction changes, or when the focused or hit element asks for it.
            if (element.laserMaxLength > 10.0f && element.visible)
            {
                Vector3 laserDirection = element.gameObject.transform.right;
                Vector3 laserSignature = element.gameObject.transform.right + element.gameObject.transform.position;
                Vector3 toCamera = mainCamera.transform.position - element.gameObject.transform.position;
                toCamera = element.gameObject.transform.InverseTransformDirection(toCamera).normalized;
                element.gameObject.transform.localRotation = element.originalLocalRotation * Quaternion.Euler(Vector3.Angle(Vector3.up, toCamera), 0.0f, 0.0f);

                Vector3 cachedSignature = Vector3.zero;
                if (!elementCache.TryGetValue(i, out cachedSignature) || (focusObject != null && focusObject.invalidateLaser) || (element.laserHit != null && element.laserHit.invalidateLaser))
                {
                    cachedSignature = Vector3.zero;
                }
                if (cachedSignature != laserSignature)
                {
                    elementCache[i] = laserSignature;
                    // The cast ignores the ItemSlot, Item, Area and ScreenQuad layers. It starts 5
                    // units along the beam, so the 5 is added back to the hit distance.
                    int laserMask = ~(1 << LayerMask.NameToLayer("ItemSlot") | 1 << LayerMask.NameToLayer("Item") | 1 << LayerMask.NameToLayer("Area") | 1 << LayerMask.NameToLayer("ScreenQuad"));
                    float laserLength = element.laserMaxLength;
                    Vector3 laserHitPoint = Vector3.zero;
                    RaycastHit laserHitInfo;
                    Vector3 laserHitNormal = Vector3.up;
                    Element laserHitElement = null;
                    if (Physics.Raycast(element.gameObject.transform.position + laserDirection * 5.0f, laserDirection, out laserHitInfo, element.laserMaxLength, laserMask))
                    {
                        laserLength = laserHitInfo.distance + 5.0f;
                        laserHitPoint = laserHitInfo.point;
                        laserHitNormal = laserHitInfo.normal;
                        ElementReference hitReference = laserHitInfo.collider.gameObject.GetComponent<ElementReference>();
                        if (hitReference != null)
                        {
                            laserHitElement = hitReference.reference;
                        }
                    }
                    element.laserHit = laserHitElement;
                    // The hit particle is created once per laser, from a prefab chosen by level
                    // id. A zero hit point counts as no hit and hides it.
                    if (element.laserHitEffect == null)
                    {
                        GameObject effectPrefab = null;
                        if (levelContainer.levelId == 8)
                        {
                            effectPrefab = Resources.Load<GameObject>("PParticlesLaserHitLevel8");
                        }
                        else if (levelContainer.levelId == 6)
                        {
                            effectPrefab = Resources.Load<GameObject>("PParticlesLaserHitLevel6");
                        }
                        else if (levelContainer.levelId == 18)
                        {
                            effectPrefab = Resources.Load<GameObject>("PParticlesLaserHitLevel18");
                        }
                        else
                        {
                            effectPrefab = Resources.Load<GameObject>("PParticlesLaserHit");
                        }
                        element.laserHitEffect = GameObject.Instantiate(effectPrefab, Vector3.zero, Quaternion.identity);
                    }
                    if (laserHitPoint != Vector3.zero)
                    {
                        element.laserHitEffect.SetActive(true);
                        element.laserHitEffect.transform.position = laserHitPoint + laserHitNormal * 0.15f;
                    }
                    else
                    {
                        element.laserHitEffect.SetActive(false);
                    }
                    Debug.DrawLine(element.gameObject.transform.position, element.gameObject.transform.position + laserDirection * laserLength, Color.red, 2.0f);
                    float laserThickness = element.gameObject.transform.localScale.y;
                    // Length is applied as x scale relative to 100 units: a 45-unit beam with
                    // thickness 0.2 gets an x scale of 0.09.
                    element.gameObject.transform.localScale = new Vector3(laserLength / 100.0f * laserThickness, laserThickness, laserThickness);
                }
            }
            else
            {
                element.laserHit = null;
                if (element.laserHitEffect != null)
                {
                    element.laserHitEffect.SetActive(false);
                }
            }
        }

        // The current top camera becomes the pose the shot blends from.
        if (actionCameraSignal != null)
        {
            actionCamera = cameraStack[cameraStack.Count - 1];
            actionCameraTarget = actionCameraSignal;
            actionCameraSignal = null;
        }

        // Shot timeline: delay, transition in, hold, transition out. With delay 0, transition 0.5
        // and duration 4 it lasts 5 s, and the blend is 0.5 at 0.25 s and again at 4.75 s. Camera
        // points more than 1 unit apart cut instead of blending.
        if (actionCamera != null)
        {
            hideGameplayUI = true;
            float actionTime = LevelTime.time - actionCameraTarget.timestamp;
            if (actionTime < actionCameraTarget.duration + actionCameraTarget.transition * 2.0f + actionCameraTarget.delay)
            {
                Transform fromTransform = actionCamera.reference.gameObject.transform;
                Transform toTransform = actionCameraTarget.reference.gameObject.transform;
                float blend = 1.0f;
                float frameExtent = 1.0f;
                if (actionTime < actionCameraTarget.delay)
                {
                    blend = 0.0f;
                    frameExtent = actionTime / (actionCameraTarget.delay + actionCameraTarget.transition);
                }
                if (actionTime < actionCameraTarget.transition + actionCameraTarget.delay)
                {
                    blend = (actionTime - actionCameraTarget.delay) / actionCameraTarget.transition;
                    frameExtent = actionTime / (actionCameraTarget.delay + actionCameraTarget.transition);
                }
                else if (actionTime > actionCameraTarget.duration + actionCameraTarget.transition + actionCameraTarget.delay)
                {
                    blend = 1.0f - (actionTime - (actionCameraTarget.duration + actionCameraTarget.transition + actionCameraTarget.delay)) / actionCameraTarget.transition;
                    frameExtent = blend;
                }
                if (actionTime >= actionCameraTarget.delay)
                {
                    if (Vector3.Distance(fromTransform.position, toTransform.position) > 1.0f)
                    {
                        transform.position = toTransform.position;
                        transform.rotation = toTransform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f);
                    }
                    else
                    {
                        transform.rotation = Quaternion.Lerp(
                            Quaternion.Euler(0.0f, actionCamera.axisX, 0.0f) * Quaternion.Euler(actionCamera.axisY, 0.0f, 0.0f) * fromTransform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f),
                            toTransform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f),
                            blend);
                    }
                }
                InGameUI.actionCameraFrame.SetActive(true);
                ActionCameraFrame actionFrame = InGameUI.actionCameraFrame.GetComponent<ActionCameraFrame>();
                InGameUI.actionCameraFrame.GetComponent<CanvasGroup>().alpha = frameExtent;
                actionFrame.extent = frameExtent;
            }
            else
            {
                actionCamera = null;
                InGameUI.actionCameraFrame.SetActive(false);
            }
        }

        float cameraTargetDistance = 0.0f;
        // Camera requests are applied only when no shot is running. Each non-opening push starts a
        // transition, which ends this loop, so later pushes wait for later frames.
        if (actionCamera == null)
        {
            while (cameraSignalPush.Count > 0 && !cameraInTransition)
            {
                EscapeCamera previousCamera = escapeCamera;
                escapeCamera = cameraSignalPush.Dequeue();
                escapeCamera.timestamp = LevelTime.time;
                // The first push onto an empty stack is the opening. It does not set the
                // transition flag, so the flag stays clear for the next queued push.
                if (cameraStack.Count == 0 && firstCameraPush == FirstCameraPushState.Opening)
                {
                    if (firstCameraMode == FirstCameraMode.FlyIn)
                    {
                        transform.rotation = escapeCamera.reference.gameObject.transform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f);
                        transform.position = escapeCamera.reference.gameObject.transform.position + transform.rotation * new Vector3(0.0f, 0.0f, -30.0f);
                    }
                    else if (firstCameraMode == FirstCameraMode.Spin180)
                    {
                        transform.rotation = escapeCamera.reference.gameObject.transform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f) * Quaternion.Euler(0.0f, 180.0f, 0.0f);
                        transform.position = escapeCamera.reference.gameObject.transform.position;
                        cameraTransitionStartTimer = 1.5f;
                    }
                    firstCameraPush = FirstCameraPushState.Playing;
                }
                else
                {
                    cameraInTransition = true;
                    firstCameraPush = FirstCameraPushState.Played;
                }
                cameraStack.Add(escapeCamera);
                rotationHintTimestamp = -100.0f;
                currentPosition = transitionStartPosition = transform.position;
                currentRotation = transitionStartRotation = transform.rotation;
                currentVia = 0;
                currentVelocity = 0.0f;
                currentTime = 0.0f;
                setMovementSound(previousCamera.reference, escapeCamera.reference);
                Debug.Log("Moving to: " + escapeCamera.reference.name);
            }

            // Back recenters a rotated camera instead of leaving it. Otherwise, above the lock,
            // the top is popped. The counter drops and the transition flag is set even when
            // neither branch runs.
            if (cameraSignalPop > 0 && !cameraInTransition)
            {
                if (canBeRecentered())
                {
                    escapeCamera.recenter = true;
                }
                else if (cameraStack.Count > cameraStackLockIndex)
                {
                    EscapeCamera previousCamera = escapeCamera;
                    Element[] returnPath = escapeCamera.viaBack;
                    float returnDistance = escapeCamera.distanceOriginal;
                    cameraStack.RemoveAt(cameraStack.Count - 1);
                    escapeCamera = cameraStack[cameraStack.Count - 1];
                    escapeCamera.timestamp = LevelTime.time;
                    escapeCamera.distance = returnDistance;
                    // The return path is the popped entry's viaBack reversed, without its last
                    // element, plus the destination: [V1, V2, B] becomes [V2, V1, A].
                    escapeCamera.via = new Element[returnPath.Length];
                    for (int i = 0; i < returnPath.Length - 1; i++)
                    {
                        escapeCamera.via[i] = returnPath[returnPath.Length - 2 - i];
                    }
                    escapeCamera.via[escapeCamera.via.Length - 1] = escapeCamera.reference;
                    rotationHintTimestamp = -100.0f;
                    currentPosition = transitionStartPosition = transform.position;
                    currentRotation = transitionStartRotation = transform.rotation;
                    currentVia = 0;
                    currentVelocity = 0.0f;
                    currentTime = 0.0f;
                    setMovementSound(previousCamera.reference, escapeCamera.reference);
                }
                cameraSignalPop--;
                cameraInTransition = true;
            }

            // Duration is 0.4 s, or 0.9 s for the opening and after the level ends, times distance
            // / 60 once above 60. A distance of 150 gives 1.0 s normally.
            float baseDuration = (firstCameraPush == FirstCameraPushState.Playing || levelEndTimestamp > 0.0f) ? 0.9f : 0.4f;
            float rotationHintDelay = 0.5f;
            float distanceFactor = Mathf.Max(1.0f, escapeCamera.distance / cameraDistanceThreshold);
            float transitionDuration = baseDuration * distanceFactor;
            currentTime = Mathf.SmoothDamp(currentTime, transitionDuration, ref currentVelocity, transitionDuration);
            currentTime = Mathf.MoveTowards(currentTime, transitionDuration, LevelTime.deltaTime * 0.001f);
            if (cameraTransitionStartTimer >= 0.0f)
            {
                cameraTransitionStartTimer -= Time.deltaTime;
                if (cameraTransitionStartTimer > 0.9f)
                {
                    currentTime = 0.0f;
                }
            }
            cameraTargetDistance = Vector3.Distance(escapeCamera.via[escapeCamera.via.Length - 1].gameObject.transform.position, transform.localPosition);
            // The transition is treated as done at 88 % progress, so new requests can start before
            // the view fully arrives.
            if (currentTime / transitionDuration > 0.88f && cameraInTransition)
            {
                cameraInTransition = false;
            }
            // After 0.5 s at a rotatable camera the rotation hint is stamped. A negative stamp
            // means it has not been shown yet for this camera.
            if (LevelTime.time - escapeCamera.timestamp >= rotationHintDelay && rotationHintTimestamp < 0.0f
                && (escapeCamera.reference.cameraType != CameraType.Fixed || escapeCamera.reference.cameraCrane != null)
                && cameraTransitionStartTimer < 0.0f)
            {
                rotationHintTimestamp = LevelTime.time;
            }

            // Each path leg's share of the progress is its keyframe distance over the total. The
            // last leg takes any overshoot. The buffer caps paths at 100 points.
            float segmentDuration = transitionDuration;
            float segmentTime = currentTime;
            int viaIndex = 0;
            viaPercentBuffer[0] = calculateCameraKeyframeDistance(transitionStartPosition, transitionStartRotation,
                escapeCamera.via[0].gameObject.transform.position,
                escapeCamera.via[0].gameObject.transform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f));
            float totalDistance = viaPercentBuffer[0];
            for (int i = 0; i < escapeCamera.via.Length - 1; i++)
            {
                viaPercentBuffer[i + 1] = calculateCameraKeyframeDistance(
                    escapeCamera.via[i].gameObject.transform.position,
                    escapeCamera.via[i].gameObject.transform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f),
                    escapeCamera.via[i + 1].gameObject.transform.position,
                    escapeCamera.via[i + 1].gameObject.transform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f));
                totalDistance += viaPercentBuffer[i + 1];
            }
            for (int i = 0; i < escapeCamera.via.Length; i++)
            {
                viaPercentBuffer[i] /= totalDistance;
            }
            float segmentStart = 0.0f;
            float segmentEnd = 0.0f;
            float progress = currentTime / transitionDuration;
            for (int i = 0; i < escapeCamera.via.Length; i++)
            {
                segmentEnd += viaPercentBuffer[i];
                // With legs 2 and 6 the shares are 0.25 and 0.75. Progress 0.5 selects leg 1 at
                // one third of the way through it.
                if (progress >= segmentStart && (progress <= segmentEnd || i == escapeCamera.via.Length - 1))
                {
                    segmentDuration = viaPercentBuffer[i] * transitionDuration;
                    segmentTime = (progress - segmentStart) * transitionDuration;
                    viaIndex = i;
                    break;
                }
                segmentStart = segmentEnd;
            }

            // Recentering runs on the final leg. Look axes ease to 0 at 150 degrees per second.
            // Horizontal crane cameras swing the crane yaw to 0 or 360, whichever side is nearer,
            // at 300 degrees per second, and stop within 3 degrees.
            if (escapeCamera.recenter && viaIndex == escapeCamera.via.Length - 1)
            {
                cameraInTransition = true;
                if (escapeCamera.reference.cameraType != CameraType.LookCraneHorizontal)
                {
                    escapeCamera.commitedAxisX = escapeCamera.axisX = Mathf.MoveTowards(escapeCamera.axisX, 0.0f, Time.deltaTime * 150.0f);
                    escapeCamera.commitedAxisY = escapeCamera.axisY = Mathf.MoveTowards(escapeCamera.axisY, 0.0f, Time.deltaTime * 150.0f);
                    if (LevelBase.closeEnough(escapeCamera.axisX, 0.0f, 0.01f) && LevelBase.closeEnough(escapeCamera.axisY, 0.0f, 0.01f))
                    {
                        cameraInTransition = false;
                        escapeCamera.recenter = false;
                    }
                }
                else
                {
                    Transform craneTransform = escapeCamera.reference.cameraCrane.gameObject.transform;
                    float targetYaw = craneTransform.eulerAngles.y < 180.0f ? 0.0f : 360.0f;
                    Vector3 targetAngles = new Vector3(craneTransform.eulerAngles.x, targetYaw, craneTransform.eulerAngles.z);
                    craneTransform.eulerAngles = Vector3.MoveTowards(craneTransform.eulerAngles, targetAngles, Time.deltaTime * 300.0f);
                    if (Mathf.Abs(Mathf.DeltaAngle(craneTransform.eulerAngles.y, 0.0f)) < 3.0f)
                    {
                        cameraInTransition = false;
                        escapeCamera.recenter = false;
                    }
                }
            }

            // On entering a new leg, the lerp origin snaps to the previous point's pose. The first
            // leg starts from where the transition began.
            if (currentVia != viaIndex && viaIndex > 0)
            {
                Transform previousVia = escapeCamera.via[viaIndex - 1].gameObject.transform;
                currentVia = viaIndex;
                currentPosition = previousVia.position;
                currentRotation = previousVia.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f);
            }

            float segmentProgress = segmentTime / segmentDuration;
            Transform targetVia = escapeCamera.via[viaIndex].gameObject.transform;
            Quaternion targetRotation = targetVia.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f);
            // Only the final leg adds the camera's yaw and then its pitch.
            if (viaIndex + 1 == escapeCamera.via.Length)
            {
                targetRotation = Quaternion.Euler(0.0f, escapeCamera.axisX, 0.0f) * Quaternion.Euler(escapeCamera.axisY, 0.0f, 0.0f) * targetRotation;
            }
            Vector3 cameraPosition = Vector3.Lerp(currentPosition, targetVia.position, segmentProgress);
            Quaternion cameraRotation = Quaternion.Lerp(currentRotation, targetRotation, segmentProgress);

            // Items without an offset are scaled to 0.5 / radius, so radius 0.25 gives scale 2.
            // Items ease from their origin to the offset over 0.5 s, and the dragged slot is
            // skipped.
            for (int i = 0; i < inventory.Length; i++)
            {
                if (inventory[i] != null && draggingItemIndex != i)
                {
                    Vector3 fitScale = Vector3.one / inventory[i].boundingSphere.radius * 0.5f;
                    ItemTransformOffset transformOffset = new ItemTransformOffset(Vector3.zero, Quaternion.identity, fitScale);
                    if (inventory[i].itemId < LevelBase.itemTransforms.Length)
                    {
                        transformOffset = LevelBase.itemTransforms[inventory[i].itemId];
                    }
                    float pickupBlend = Mathf.SmoothStep(0.0f, 1.0f, (LevelTime.time - inventory[i].pickupTimestamp) * 2.0f);
                    Transform itemTransform = inventory[i].gameObject.transform;
                    itemTransform.localPosition = Vector3.Lerp(inventory[i].originalPosition, transformOffset.position, pickupBlend);
                    itemTransform.localRotation = transformOffset.rotation;
                    itemTransform.localScale = Vector3.Lerp(inventory[i].originalScale, transformOffset.scale, pickupBlend);
                }
            }

            if (draggingItemIndex != -1)
            {
                Transform draggedTransform = inventory[draggingItemIndex].gameObject.transform;
                // The dragged item follows the screen-quad hit at up to 100 units per second.
                draggedTransform.position = Vector3.MoveTowards(draggedTransform.position, screenQuadHitPoint, Time.deltaTime * 100.0f);
            }

            if (!debugFlyMode)
            {
                Vector3 finalPosition = cameraPosition;
                Quaternion finalRotation = cameraRotation;
                // After a load the view starts 2 units back and moves forward as the square root
                // of progress, over 0.75 s.
                if (loadShowOffTime >= 0.0f && LevelTime.time - loadShowOffTime < 0.75f)
                {
                    float showOffProgress = (LevelTime.time - loadShowOffTime) / 0.75f;
                    finalPosition += transform.rotation * Vector3.forward * -2.0f * (1.0f - Mathf.Pow(showOffProgress, 0.5f));
                }
                // Until the shake end time passes, the view is jittered within a 0.5-unit sphere
                // and movement sound handling is skipped.
                if (shakeTimestamp < 0.0f || LevelTime.time - shakeTimestamp > 0.0f)
                {
                    if (movementSound != null)
                    {
                        Sound moveSound = movementSound.sound;
                        // The movement sound fades out once the view has been within 5 units of
                        // its target for 0.1 s, and fades in once it has been farther than that
                        // for 0.01 s.
                        if (cameraTargetDistance > 5.0f)
                        {
                            movementSound.stoppedTime = LevelTime.time;
                        }
                        else
                        {
                            movementSound.startedTime = LevelTime.time;
                        }
                        if (movementSound.stoppedTime > 0.0f && LevelTime.time - movementSound.stoppedTime > 0.1f)
                        {
                            moveSound.source.volume = Mathf.MoveTowards(moveSound.source.volume, 0.0f, Time.deltaTime * 1.5f);
                        }
                        else if (movementSound.startedTime >= 0.0f && LevelTime.time - movementSound.startedTime > 0.01f)
                        {
                            int clipIndex = moveSound.clipIndex >= 0 ? moveSound.clipIndex : 0;
                            float maxVolume = AudioPlayer.getSoundMaxVolume(moveSound, clipIndex);
                            moveSound.source.volume = Mathf.MoveTowards(moveSound.source.volume, maxVolume, Time.deltaTime * 10.0f);
                        }
                        if (!moveSound.isPlaying() && moveSound.source.volume > 0.0f)
                        {
                            AudioPlayer.play(moveSound);
                        }
                        if (moveSound.source.volume == 0.0f)
                        {
                            moveSound.source.Stop();
                        }
                    }
                    transform.localPosition = finalPosition;
                }
                else
                {
                    transform.localPosition = finalPosition + UnityEngine.Random.insideUnitSphere * 0.5f;
                }
                transform.localRotation = finalRotation;
            }
        }

        // The level delegate gets an Update event every frame, whatever the input state.
        processEvent(InteractionEventType.Update);

        // LookYP40 cameras show the vertical hint at half alpha, fading over 2 s. Other rotatable
        // cameras show the horizontal hint fading over 1 s, keeping 0.2 alpha once stamped. All
        // other cases fade both hints out.
        bool noCameraControl = (escapeCamera.reference.cameraType == CameraType.Fixed && escapeCamera.reference.cameraCrane == null) || (focusObject != null && focusObject.dragPriority);
        if (escapeCamera.reference.cameraType == CameraType.LookYP40 && actionCamera == null)
        {
            InGameUI.rotationHintXImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            InGameUI.rotationHintYImage.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(1.0f - (LevelTime.time - rotationHintTimestamp) * 0.5f) * 0.5f);
        }
        else if (!noCameraControl && actionCamera == null)
        {
            InGameUI.rotationHintXImage.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(1.0f - (LevelTime.time - rotationHintTimestamp)) * 0.5f * 0.8f + (rotationHintTimestamp >= 0.0f ? 0.2f : 0.0f));
            InGameUI.rotationHintYImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        }
        else
        {
            InGameUI.rotationHintXImage.color = new Color(1.0f, 1.0f, 1.0f, Mathf.MoveTowards(InGameUI.rotationHintXImage.color.a, 0.0f, Time.deltaTime * 5.0f));
            InGameUI.rotationHintYImage.color = new Color(1.0f, 1.0f, 1.0f, Mathf.MoveTowards(InGameUI.rotationHintYImage.color.a, 0.0f, Time.deltaTime * 5.0f));
        }

        if (WalkthroughSystem.isPlaying())
        {
            InGameUI.rotationHintXImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            InGameUI.rotationHintYImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        }
        else
        {
            walkthroughSelectedItem = -1;
        }

        bool backActive = isBackButtonActive();
        InGameUI.backButton.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, backActive ? 0.9f : 0.25f);

        bool hasQuests = LevelBase.openQuests.Count > 0;
        if (hasQuests != InGameUI.helpButton.activeSelf)
        {
            InGameUI.helpButton.SetActive(hasQuests);
        }

        // A set menu timestamp returns to the main menu after 2 s.
        if (showMenuTimestamp > 0.0f && LevelTime.time - showMenuTimestamp > 2.0f)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
        }

        itemCamera.SetActive(actionCamera == null && !InGameUI.menuActive);
        if (itemsWalkthrough.activeSelf != WalkthroughSystem.isPlaying())
        {
            itemsWalkthrough.SetActive(WalkthroughSystem.isPlaying());
        }
        bool showGameItems = !WalkthroughSystem.isPlaying() && activeNote == null && !InGameUI.note.gameObject.activeSelf;
        if (itemsGame.activeSelf != showGameItems)
        {
            itemsGame.SetActive(showGameItems);
        }

        // Field of view follows the screen aspect: 76 at 0.75 or wider, 90 at 0.5 or narrower, and
        // interpolated between, passing 82 at 0.5625. An aspect of 0.53125 gives 86. The item
        // camera gets the same value.
        float aspect = (float)Screen.width / Screen.height;
        float fieldOfView = 82.0f;
        if (aspect >= 0.75f)
        {
            fieldOfView = 76.0f;
        }
        else if (aspect <= 0.5f)
        {
            fieldOfView = 90.0f;
        }
        else if (aspect <= 0.5625f && aspect >= 0.5f)
        {
            fieldOfView = Mathf.Lerp(90.0f, 82.0f, (aspect - 0.5f) / 0.0625f);
        }
        else if (aspect >= 0.5625f && aspect <= 0.75f)
        {
            fieldOfView = Mathf.Lerp(82.0f, 76.0f, (aspect - 0.5625f) / 0.1875f);
        }
        if (GetComponent<Camera>().fieldOfView != fieldOfView)
        {
            GetComponent<Camera>().fieldOfView = fieldOfView;
        }
        if (itemCamera.GetComponent<Camera>().fieldOfView != fieldOfView)
        {
            itemCamera.GetComponent<Camera>().fieldOfView = fieldOfView;
        }

        // The sky turns steadily with level time through the copied skybox material.
        RenderSettings.skybox.SetFloat("_Rotation", 1.0f * LevelTime.time);

        InGameUI.gameplay.GetComponent<CanvasGroup>().alpha = Mathf.MoveTowards(InGameUI.gameplay.GetComponent<CanvasGroup>().alpha, hideGameplayUI ? 0.0f : 1.0f, Time.deltaTime * 5.0f);

        // The hint glow shows between 60 and 90 s after the last hint stamp, while quests are
        // open, fewer than 5 help clicks were made and the game is locked. The hint-for-hints
        // shows only before the first click.
        float timeSinceHint = LevelTime.time - hintHintTimestamp;
        if (hasQuests && InGameUI.helpClicked < 5 && !PlayerSave.current.gameUnlocked && timeSinceHint > hintDurationMin && timeSinceHint < hintDurationMax)
        {
            InGameUI.hintGlow.SetActive(true);
            InGameUI.hintForHints.gameObject.SetActive(InGameUI.helpClicked == 0);
        }
        else
        {
            InGameUI.hintGlow.SetActive(false);
            InGameUI.hintForHints.gameObject.SetActive(false);
        }

        // The last flag is true only while the current press began over the UI.
        WalkthroughSystem.update(transform, inventory, selectedItemIndex, fingerState, screenQuadHitPoint, pointerOverUI && downClickId == currentClickId);
    }
    
    /// <summary>
    /// Number of registered elements. Loops over elements stop here.
    /// </summary>
    public static int elementCount = 0;
    
    public static LevelContainer levelContainer = null;
    
    /// <summary>
    /// Element under the current press, or the placeholder element for UI presses. Null between
    /// presses.
    /// </summary>
    public static Element focusObject = null;
    public static Element hitObject = null;
    /// <summary>
    /// Drag values are in screen-quad units: the local hit point times 40.
    /// </summary>
    public static Vector3 downPosition = Vector3.zero;
    public static Vector3 difference = Vector3.zero;
    public static Vector3 differenceFrame = Vector3.zero;
    public static float differenceDistance = 0.0f;
    public static GameObject hiddenClone = null;


    /// <summary>
    /// -1 while no slot shake runs.
    /// </summary>
    private static float shakeItemsTimestamp = -1f;
    
    /// <summary>
    /// Level time restored from a save. Update adds it to the time since the scene started.
    /// </summary>
    public static float levelElapsedTime = 0.0f;
    public static float levelStartTimestamp = -1.0f;
    /// <summary>
    /// LevelTime value at finishLevel. Any positive value marks the level as ended and blocks
    /// further finishLevel calls.
    /// </summary>
    public static float levelEndTimestamp = -1.0f;
    
    public static bool levelAlreadyCompleted = false;

    public static float hintHintTimestamp = 0.0f;
    /// <summary>
    /// Counted per level. The breakables achievement fires when the broken count reaches the count
    /// from registration.
    /// </summary>
    private static int numBreakablesBroken = 0;
    private static int numBreakablesOnLevel = 0;
    public static float faraway3endingOverlay = 0.0f;
    
    public static int levelNumber = -1;

    /// <summary>
    /// Stack depth at or below which back is disabled.
    /// </summary>
    public static int cameraStackLockIndex = 1;
    /// <summary>
    /// Transition state: the pose where the move began, and the pose at which the current leg's
    /// lerp starts.
    /// </summary>
    private static Vector3 transitionStartPosition = Vector3.zero;
    private static Quaternion transitionStartRotation = Quaternion.identity;
    private static Vector3 currentPosition = Vector3.zero;
    private static Quaternion currentRotation = Quaternion.identity;
    private static int currentVia = -1;
    /// <summary>
    /// Set when a push or pop starts. Cleared at 88 % progress or when recentering ends. While set,
    /// queued requests wait.
    /// </summary>
    private static bool cameraInTransition = false;
    /// <summary>
    /// Per-laser signature keyed by element index. A missing key forces a recast.
    /// </summary>
    private static Dictionary<int, Vector3> elementCache = new Dictionary<int, Vector3>();
        
    private static Camera mainCamera = null;
    private static float[] viaPercentBuffer = new float[100];
    public static List<CameraControls.EscapeCamera> cameraStack = new List<CameraControls.EscapeCamera>(100);
    private static Queue<CameraControls.EscapeCamera> cameraSignalPush = new Queue<CameraControls.EscapeCamera>(100);
    /// <summary>
    /// Fixed capacity of 1024 registered elements.
    /// </summary>
    public static Element[] elements = new Element[1024];

    /* ACTIVE NOTE */
    private static Element activeNote = null;
    private static Vector3 activeNotePosition = new Vector3();
    private static Quaternion activeNoteRotation = new Quaternion();
    private static Vector3 activeNoteScale = new Vector3();
    private static Vector3 activeNoteScaleTarget = new Vector3();
    private static float activeNoteTimestamp = 0f;
    
    /// <summary>
    /// Sorts hits nearest first.
    /// </summary>
    private class RaycastHitComparer: IComparer<RaycastHit>
    {
        public int Compare(RaycastHit a, RaycastHit b) {
            return a.distance.CompareTo(b.distance);
        }
    }
    
    public class CameraAxisRotation
    {
        public float start = 0.0f;
        public float current = 0.0f;
        public float currentSmooth = 0.0f;
        public float min = -0.25f;
        public float max = 0.25f;
    }
    
    /// <summary>
    /// One camera stop. axisX and axisY are the live yaw and pitch in degrees, and the committed
    /// pair is the angle each new drag starts from. timestamp, delay, transition and duration drive
    /// action shots. distance sets transition length, and via and viaBack hold the outgoing and
    /// return paths.
    /// </summary>
    public class EscapeCamera
    {
        public float axisX = 0.0f;
        public float axisY = 0.0f;
        
        public float commitedAxisX = 0.0f;
        public float commitedAxisY = 0.0f;
        
        public float timestamp = 0.0f;
        public float duration = 0.0f;
        public float delay = 0.0f;
        public float transition = 0.0f;
        public float distance = 0.0f;
        public float distanceOriginal = 0.0f;
        
        public bool recenter = false;
        
        public Element reference;
        public Element[] via;
        public Element[] viaBack;
    }

    private class CameraSegment
    {
        public Vector3 positionA;
        public Vector3 positionB;
        public Vector3 positionC;
        public float length;
        public Quaternion rotationA;
        public Quaternion rotationB;
        public Quaternion rotationC;
        public EscapeCamera returnPoint;
    }

    private static List<CameraSegment> cameraAnimationSegments = new List<CameraSegment>();

    /// <summary>
    /// Placeholder focus for presses on the UI. It is never registered, so it never matches a scene
    /// element.
    /// </summary>
    private static Element fakeGuiElement = new Element();
    
    public float currentCameraTime = 0.0f;
    public float currentCameraSpeed = 0.0f;
    /// <summary>
    /// Keyframe distance above which transitions slow down in proportion.
    /// </summary>
    public static float cameraDistanceThreshold = 60.0f;

    /// <summary>
    /// Test playback state. isDragStep walks recorded drag substeps, and stepDone blocks a new
    /// replayed press until the last one is released.
    /// </summary>
    private bool isDragStep = false;
    private int currentSubstepNum = 0;
    private float timeSinceLastStep = 0.0f;
    private bool stepDone = true;
    private Vector3 lastDragPos = Vector3.zero;
    public static float timeToRecord = 0.0f;
    

    /// <summary>
    /// Cached back-button state, refreshed by Update on release and on idle frames.
    /// </summary>
    private static bool backButtonActiveCurrent = false;
    
    /// <summary>
    /// Once a drag starts turning the camera it stays a camera drag until release, and its Drag and
    /// DragEnd events do not reach the level.
    /// </summary>
    private bool cameraMovementActive = false;
    
    private bool drawDebugLevelSelect = false;
    private bool drawDebugItems = false;
    private GameObject debugCameraContainer = null;
    private Camera[] debugCameras = null;
    private Element[] debugCameraElements = null;
    private int debugScrollOffset = 0;

    private bool debugFlyMode = false;
    private bool debugHideUI = false;
    private Vector3 flyGoalPosition;
    private Vector2 flyModeLook = new Vector2(180.0f, 0);
    private Vector2 flyGoalRotation = new Vector2(180.0f, 0);
    private Vector2 flyLookVelocity = Vector2.zero;
    private Vector3 flyMoveVelocity = Vector3.zero;

    /// <summary>
    /// Opening until the first push, Playing during the first move, then Played.
    /// </summary>
    private FirstCameraPushState firstCameraPush = FirstCameraPushState.Opening;

    /// <summary>
    /// Last canvas size and item camera field of view used to place the slot anchors.
    /// </summary>
    private Rect lastSize = new Rect(0, 0, 0, 0);
    private float lastFov = 0.0f;

    /// <summary>
    /// SmoothDamp state for the transition clock.
    /// </summary>
    private float currentVelocity = 0.0f;
    private float currentTime = 0.0f;

    private Vector3 dragCenter = Vector3.zero;
    private int currentDragId = -1;
    private float touchDistance = 0.0f;
    /// <summary>
    /// Ensures DragEnd is sent once per press, either on release or on the next idle frame.
    /// </summary>
    private bool dispatchedDragEnd = false;
    /// <summary>
    /// (-1, -1, -1) marks that no drag position has been stored yet.
    /// </summary>
    private Vector3 lastDrag = new Vector3(-1, -1, -1);
    private int currentClickId = 0;
    private int downClickId = -1;

    /// <summary>
    /// Idle and push thresholds for the save counter.
    /// </summary>
    private const float SAVE_IDLE_TRESHOLD = 60.0f;
    private const float SAVE_PUSH_TRESHOLD = 20.0f;
    private static float performSave = 0.0f;
    /// <summary>
    /// The builder's maximum capacity is fixed at 2048 characters, so longer label markup cannot be
    /// appended.
    /// </summary>
    private static StringBuilder labelBuffer = new StringBuilder(2048, 2048);
    private static float showMenuTimestamp = -1.0f;
    /// <summary>
    /// Window, in seconds since the last hint stamp, during which the hint glow shows.
    /// </summary>
    public const float hintDurationMin = 60.0f;
    public const float hintDurationMax = 90.0f;

    /// <summary>
    /// Returns true for a left mouse-up inside the rect and consumes that event. Mouse y is flipped
    /// because GUI rects start at the top.
    /// </summary>
    public static bool area(Rect region)
    {
        EventType eventType = Event.current.type;
        bool clicked = false;
        if (eventType == EventType.MouseUp && Event.current.button == 0)
        {
            if (region.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
            {
                clicked = true;
                GUI.changed = true;
                Event.current.Use();
            }
        }
        return clicked;
    }

    /// <summary>
    /// Draws on Repaint only. With an outline colour, the text is first drawn in that colour at
    /// four 2-pixel offsets, then drawn in the main colour on top.
    /// </summary>
    public static void label(Rect rect, string text, int size = 12, TextAnchor alignment = TextAnchor.MiddleCenter, string color = "white", string outlineColor = "", bool bold = false, string suffix = "")
    {
        if (Event.current.type == EventType.Repaint)
        {
            GUI.skin.label.alignment = alignment;
            if (outlineColor != string.Empty)
            {
                labelBuffer.Length = 0;
                if (bold)
                { 
                    labelBuffer.Append("<b>");
                }
                labelBuffer.Append("<color=").Append(outlineColor).Append("><size=").Append(size).Append(">").Append(text).Append("</size></color>");
                if (bold)
                { 
                    labelBuffer.Append("</b>");
                }
                labelBuffer.Append(suffix);
                string textToDisplay = labelBuffer.ToString();
                rect.x += 2.0f;
                GUI.Label(rect, textToDisplay);
                rect.x -= 2.0f;
                rect.x -= 2.0f;
                GUI.Label(rect, textToDisplay);
                rect.x += 2.0f;
                rect.y += 2.0f;
                GUI.Label(rect, textToDisplay);
                rect.y -= 2.0f;
                rect.y -= 2.0f;
                GUI.Label(rect, textToDisplay);
                rect.y += 2.0f;
                
            }
            labelBuffer.Length = 0;
            if (bold)
            { 
                labelBuffer.Append("<b>");
            }
            labelBuffer.Append("<color=").Append(color).Append("><size=").Append(size).Append(">").Append(text).Append("</size></color>");
            if (bold)
            { 
                labelBuffer.Append("</b>");
            }
            labelBuffer.Append(suffix);
            GUI.Label(rect, labelBuffer.ToString());
        }
    }

    /// <summary>
    /// The debug grid shows 24 camera views and a next-page cell. Thirty camera elements make 2
    /// pages, with the second page showing elements 24 to 29. Clicking a view pushes that camera at
    /// speed 1000 and closes the grid.
    /// </summary>
    void OnGUI()
    {
        WalkthroughSystem.gui();
        if (drawDebugLevelSelect)
        {
            if (debugCameraElements == null)
            {
                debugScrollOffset = 0;
                List<Element> cameraElements = new List<Element>();
                for (int i = 0; i < elementCount; i++)
                {
                    Element element = elements[i];
                    if (element.name.StartsWith("cam") || element.name.Contains(".cam"))
                    {
                        cameraElements.Add(element);
                    }
                }
                debugCameraElements = cameraElements.ToArray();
            }
            if (debugCameraContainer == null)
            {
                debugCameraContainer = new GameObject();
                debugCameras = new Camera[25];
                for (int i = 0; i < debugCameras.Length; i++)
                {
                    GameObject cameraObject = new GameObject();
                    cameraObject.SetActive(false);
                    cameraObject.transform.SetParent(debugCameraContainer.transform);
                    debugCameras[i] = cameraObject.AddComponent<Camera>();
                }
            }
            for (int i = 0; i < debugCameras.Length; i++)
            {
                int column = i % 5;
                int row = i / 5;
                Rect screenRect = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
                Rect cellRect = new Rect(screenRect.width / 5.0f * column + screenRect.x, screenRect.height / 5.0f * row + screenRect.y, screenRect.width / 5.0f, screenRect.height / 5.0f);
                int pageCount = (int)Mathf.Ceil((float)debugCameraElements.Length / (debugCameras.Length - 1));
                int elementIndex = i + (debugScrollOffset % pageCount) * (debugCameras.Length - 1);
                if (i == debugCameras.Length - 1)
                {
                    Rect labelRect = cellRect;
                    labelRect.x += 10.0f;
                    labelRect.width -= 20.0f;
                    label(labelRect, "->", 20, TextAnchor.MiddleCenter, "white", "black", true);
                    if (area(cellRect))
                    {
                        debugScrollOffset++;
                    }
                }
                else if (elementIndex >= debugCameraElements.Length)
                {
                    debugCameras[i].gameObject.SetActive(false);
                }
                else
                {
                    debugCameras[i].gameObject.SetActive(true);
                    debugCameras[i].transform.rotation = debugCameraElements[elementIndex].gameObject.transform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f);
                    debugCameras[i].transform.position = debugCameraElements[elementIndex].gameObject.transform.position;
                    // Viewport rects start at the bottom, so the row offset is subtracted from 1.
                    debugCameras[i].rect = new Rect(
                        column * (screenRect.width / Screen.width / 5.0f) + screenRect.x / Screen.width,
                        1.0f - screenRect.height / Screen.height / 5.0f - (row * (screenRect.height / Screen.height / 5.0f) + screenRect.y / Screen.height),
                        screenRect.width / Screen.width / 5.0f,
                        screenRect.height / Screen.height / 5.0f);
                    if (cellRect.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
                    {
                        Rect labelRect = cellRect;
                        labelRect.x += 10.0f;
                        labelRect.width -= 20.0f;
                        // The text after "cam" gets spaces before capitals, so "camBigDoor" reads
                        // "Big Door".
                        string cameraName = debugCameraElements[elementIndex].name.Split(new string[] { "cam" }, StringSplitOptions.None)[1];
                        string readableName = Regex.Replace(cameraName, "([A-Z])", " $1").Trim();
                        label(labelRect, readableName, 12, TextAnchor.MiddleCenter, "white", "black", true);
                    }
                    if (area(cellRect))
                    {
                        pushCamera(debugCameraElements[elementIndex], (Element)null, 1000.0f);
                        drawDebugLevelSelect = false;
                        break;
                    }
                }
            }
        }
        else if (debugCameraContainer != null)
        {
            Destroy(debugCameraContainer);
            debugCameraContainer = null;
        }

        // Debug buttons add items without hiding their scene objects.
        if (drawDebugItems)
        {
            float buttonY = 10.0f;
            for (int i = 0; i < LevelBase.items.Length; i++)
            {
                if (GUI.Button(new Rect(10.0f, buttonY, 200.0f, 20.0f), LevelBase.items[i]))
                {
                    takeItem<int>(i, false, true);
                }
                buttonY += 20.0f;
            }
        }
    }
    
    /// <summary>
    /// During playback a press is faked when the step delay has passed and the previous step has
    /// been released. Back steps press the back button. While recording, the time since the last
    /// step and the start point are kept.
    /// </summary>
    private bool GetMouseButtonDown0(bool inputDisabled)
    {
        if (inputDisabled)
        {
            return false;
        }
        if (TestRecorder.isPlayback && timeSinceLastStep >= TestRecorder.currentStep.delay && !isDragStep && stepDone)
        {
            timeSinceLastStep = 0.0f;
            if (TestRecorder.currentStep.isDragStart)
            {
                isDragStep = true;
            }
            if (TestRecorder.currentStep.uiElement == UiElements.Back)
            {
                PointerEventData pointer = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute(InGameUI.backButton, pointer, ExecuteEvents.submitHandler);
            }
            stepDone = false;
            return true;
        }
        if (TestRecorder.isRecording && Input.GetMouseButtonDown(0))
        {
            timeToRecord = timeSinceLastStep;
            timeSinceLastStep = 0.0f;
            TestRecorder.mouseStartPosition = mainCamera.ScreenToViewportPoint(Input.mousePosition);
            return true;
        }
        return Input.GetMouseButtonDown(0);
    }

    /// <summary>
    /// A replayed drag advances one substep per frame and ends two entries before the end of the
    /// recorded points. Recording stores each new drag point in viewport space.
    /// </summary>
    private bool GetMouseButton0(bool inputDisabled)
    {
        if (inputDisabled)
        {
            return false;
        }
        if (downClickId != currentClickId)
        {
            return false;
        }
        if (TestRecorder.isPlayback && isDragStep)
        {
            currentSubstepNum++;
            if (currentSubstepNum == TestRecorder.currentStep.stepClickLocations.Length - 2)
            {
                isDragStep = false;
            }
            return true;
        }
        if (TestRecorder.isRecording)
        {
            if (Input.GetMouseButton(0) && lastDragPos != mainCamera.ScreenToViewportPoint(Input.mousePosition))
            {
                TestRecorder.mouseDragPosition.Add(mainCamera.ScreenToViewportPoint(Input.mousePosition));
                lastDragPos = mainCamera.ScreenToViewportPoint(Input.mousePosition);
            }
        }
        return Input.GetMouseButton(0);
    }
    
    /// <summary>
    /// A replayed release resets the substep and prepares the next step. While recording, the end
    /// point is stored and the step is recorded with the saved delay.
    /// </summary>
    private bool GetMouseButtonUp0(bool inputDisabled)
    {
        if (inputDisabled)
        {
            return false;
        }
        if (downClickId != currentClickId)
        {
            return false;
        }
        if (TestRecorder.isPlayback && !stepDone)
        {
            currentSubstepNum++;
            stepDone = true;
            currentSubstepNum = 0;
            TestRecorder.PrepareNextStep();
            return true;
        }
        if (TestRecorder.isRecording)
        {
            if (Input.GetMouseButtonUp(0))
            {
                TestRecorder.mouseEndPosition = mainCamera.ScreenToViewportPoint(Input.mousePosition);
                TestRecorder.RecordStep(timeToRecord);
            }
        }
        return Input.GetMouseButtonUp(0);
    }
    
    /// <summary>
    /// Silences the previous movement sound and picks the first pair that matches the two cameras
    /// in either order. Without movement sounds defined for the level it does nothing.
    /// </summary>
    private static void setMovementSound(Element camera1, Element camera2)
    {
        if (LevelBase.movementSounds == null)
        {
            return;
        }
        
        if (movementSound != null && movementSound.sound.source != null)
        {
            movementSound.sound.source.volume = 0.0f;
            movementSound.sound.source.Stop();
        }
        
        movementSound = null;

        foreach (CameraPairSound pair in LevelBase.movementSounds)
        {
            if ((pair.camera1 == camera1 && pair.camera2 == camera2) || (pair.camera1 == camera2 && pair.camera2 == camera1))
            {
                movementSound = pair;
                movementSound.stoppedTime = -1.0f;
                movementSound.startedTime = LevelTime.time;
                break;
            }
        }
    }

    /// <summary>
    /// End time of the screen shake. -1 means no shake.
    /// </summary>
    private static float shakeTimestamp = -1.0f;

    public static void shakeCamera(float duration = 1.0f)
    {
        shakeTimestamp = LevelTime.time + duration;
    }

    public static void stopShake()
    {
        shakeTimestamp = -1.0f;
    }
    
    /// <summary>
    /// Free-look cameras can recenter when the yaw and pitch magnitudes sum to more than 9 degrees:
    /// 6 and -4 give 10. Horizontal crane cameras can when the crane yaw is more than 3 degrees
    /// from 0. Neither applies while a recenter is already running.
    /// </summary>
    public static bool canBeRecentered()
    {
        if (escapeCamera.reference == null)
        {
            return false;   
        }
        return !escapeCamera.recenter && 
            ((escapeCamera.reference.cameraType != CameraType.Fixed && 
              Mathf.Abs(escapeCamera.axisX) + Mathf.Abs(escapeCamera.axisY) > 9.0f &&
              escapeCamera.reference.cameraType != CameraType.LookX360 &&
              escapeCamera.reference.cameraType != CameraType.LookCraneHorizontal) ||
            (escapeCamera.reference.cameraType == CameraType.LookCraneHorizontal &&
             Mathf.Abs(Mathf.DeltaAngle(escapeCamera.reference.cameraCrane.gameObject.transform.eulerAngles.y, 0.0f)) > 3.0f));
    }
    
    public static bool isBackButtonActive()
    {
        return backButtonActiveCurrent;
    }
    
    /// <summary>
    /// Back is accepted only when nothing is queued, no shot runs and no transition is active, so
    /// repeated taps do not stack pops.
    /// </summary>
    public static void back()
    {
        if ((cameraStack.Count > cameraStackLockIndex || canBeRecentered()) && actionCamera == null && cameraSignalPop == 0 && cameraSignalPush.Count == 0 && !cameraInTransition)
        {
            CameraControls.popCamera();
            if (TestRecorder.isRecording)
            {
                TestRecorder.uiElement = UiElements.Back;
            }
        }
    }

    /// <summary>
    /// Up events break breakables and collect focused notes. Drag and DragEnd turn the camera
    /// according to its type. Other events, and camera-free drags, go to the level's delegate,
    /// which always gets Update.
    /// </summary>
    private void processEvent(InteractionEventType type)
    {
        if (escapeCamera.reference == null)
        {
            return;
        }
        if (type == InteractionEventType.Up)
        {
            if (focusObject != null && focusObject.usable && focusObject.breakable)
            {
                AudioPlayer.play(focusObject.soundActivate);
                // Child elements of a broken object get a time stamp.
                Transform parent = focusObject.gameObject.transform;
                for(int i = 0; i < parent.childCount; i ++)
                {
                    ElementReference reference = parent.GetChild(i).GetComponent<ElementReference>();
                    if (reference != null)
                    {
                        LevelBase.stampNow(reference.reference);
                    }
                }
                GameObject smokeParticle = Resources.Load<GameObject>("Smoke");
                GameObject.Instantiate(smokeParticle, focusObject.gameObject.transform.position + Vector3.up * 0.9f, Quaternion.identity);
                focusObject.usable = false;
                numBreakablesBroken++;
                if (numBreakablesBroken == numBreakablesOnLevel)
                {
                    GameServices.saveAchievement("ACHIEVEMENT_ID_LEVEL_BREAKABLES");
                    PlayerSave.current.allBreakablesOnLevel[levelContainer.levelId-1] = Convert.ToByte(true);
                    PlayerSave.flush();
                }
                bool allBreakables = true;
                // The all-breakables achievement needs every level in chapter mapping 2 to be
                // flagged.
                for (int i = 0; i < Menu.levelMapping[2].Length; i++)
                {
                    if (!Convert.ToBoolean(PlayerSave.current.allBreakablesOnLevel[Menu.levelMapping[2][i]-1]))
                    {
                        allBreakables = false;
                        break;
                    }
                }
                if (allBreakables)
                {
                    GameServices.saveAchievement("ACHIEVEMENT_ID_ALL_BREAKABLES");
                }
            }
            
            foreach (var note in notes) {
                if (note != null && note.focused) {
                    takeNote(note);
                }
            }
        }
        // Camera dragging is off for fixed cameras without a crane, for focused elements with drag
        // priority, and during the opening hold.
        bool noCamera = escapeCamera.reference.cameraType == CameraType.Fixed && escapeCamera.reference.cameraCrane == null || (focusObject != null && focusObject.dragPriority) || cameraTransitionStartTimer >= 0.0f;
        if (type == InteractionEventType.Drag || type == InteractionEventType.DragEnd)
        {
            if (!noCamera && draggingItemIndex == -1 && focusObject != fakeGuiElement)
            {
                escapeCamera.recenter = false;
                // The crane turns 15 degrees per screen-quad unit of frame movement, clamped to
                // the camera's limits.
                if (escapeCamera.reference.cameraCrane != null && (focusObject == escapeCamera.reference.cameraCrane && escapeCamera.reference.cameraType == CameraType.Fixed || escapeCamera.reference.cameraType == CameraType.LookCraneFree ))
                {
                    Vector3 eulerAngles = escapeCamera.reference.cameraCrane.gameObject.transform.eulerAngles;
                    eulerAngles.y = Mathf.Clamp(eulerAngles.y + differenceFrame.x * 15.0f, escapeCamera.reference.cameraMinX, escapeCamera.reference.cameraMaxX);
                    eulerAngles.x = Mathf.Clamp(eulerAngles.x - differenceFrame.y * 15.0f, escapeCamera.reference.cameraMinY, escapeCamera.reference.cameraMaxY);
                    escapeCamera.reference.cameraCrane.gameObject.transform.eulerAngles = eulerAngles;
                    if (type != InteractionEventType.DragEnd)
                    {
                        rotationHintTimestamp = LevelTime.time;
                    }
                    cameraMovementActive = true;
                }
                else if (escapeCamera.reference.cameraCrane != null && escapeCamera.reference.cameraType == CameraType.LookCraneFree2)
                {
                    if (difference.magnitude > 0.1f) {
                        Element crane = escapeCamera.reference.cameraCrane;
                        crane.craneX += differenceFrame.x * 15.0f;
                        crane.craneX = Mathf.Clamp(crane.craneX, escapeCamera.reference.cameraMinX, escapeCamera.reference.cameraMaxX);
                        crane.craneY -= differenceFrame.y * 15.0f;
                        crane.craneY = Mathf.Clamp(crane.craneY, escapeCamera.reference.cameraMinY, escapeCamera.reference.cameraMaxY);
                        crane.gameObject.transform.localRotation = Quaternion.Euler(0.0f, crane.craneX, 0.0f) * Quaternion.Euler(crane.craneY, 0.0f, 0.0f) * crane.originalLocalRotation;
                        if (type != InteractionEventType.DragEnd)
                        {
                            rotationHintTimestamp = LevelTime.time;
                        }
                        cameraMovementActive = true;
                    }
                }
                else if (focusObject == null || (difference.magnitude > 0.1f || cameraMovementActive))
                {
                    cameraMovementActive = true;
                    if (escapeCamera.reference.cameraCrane != null && (focusObject == escapeCamera.reference.cameraCrane || escapeCamera.reference.cameraType != CameraType.Fixed))
                    {
                        Vector3 eulerAngles = escapeCamera.reference.cameraCrane.gameObject.transform.eulerAngles;
                        eulerAngles.y = Mathf.Clamp(eulerAngles.y + difference.x * Time.deltaTime * 40.0f * 1.5f, escapeCamera.reference.cameraMinX, escapeCamera.reference.cameraMaxX);
                        escapeCamera.reference.cameraCrane.gameObject.transform.eulerAngles = eulerAngles;
                        if (type != InteractionEventType.DragEnd)
                        {
                            rotationHintTimestamp = LevelTime.time;
                        }
                        cameraMovementActive = true;
                    }
                    else if (escapeCamera.reference.cameraType == CameraType.LookX50                             
                        || escapeCamera.reference.cameraType == CameraType.LookX100
                        || escapeCamera.reference.cameraType == CameraType.LookX150
                        || escapeCamera.reference.cameraType == CameraType.LookX200
                        || escapeCamera.reference.cameraType == CameraType.LookX250)
                    {
                        // The limit is half the range in the type name: LookX100 allows ±50
                        // degrees. The angle is the committed angle plus 20 degrees per unit, so a
                        // 1.5-unit drag turns 30 degrees. The sign flips for cameras turned upside
                        // down.
                        float limitX = 0.0f;
                        if (escapeCamera.reference.cameraType == CameraType.LookX50)
                        {
                            limitX = 25.0f;    
                        }
                        else if (escapeCamera.reference.cameraType == CameraType.LookX100)
                        {
                            limitX = 50.0f;    
                        }
                        else if (escapeCamera.reference.cameraType == CameraType.LookX150)
                        {
                            limitX = 75.0f;
                        }
                        else if (escapeCamera.reference.cameraType == CameraType.LookX200)
                        {
                            limitX = 100.0f;
                        }
                        else if (escapeCamera.reference.cameraType == CameraType.LookX250)
                        {
                            limitX = 125.0f;
                        }
                        
                        if (Vector3.Dot(escapeCamera.reference.gameObject.transform.up, Vector3.down) > 0) {
                            escapeCamera.axisX = Mathf.Clamp(escapeCamera.commitedAxisX - difference.x * 40.0f * 0.5f, -limitX, limitX);
                        } else {
                            escapeCamera.axisX = Mathf.Clamp(escapeCamera.commitedAxisX + difference.x * 40.0f * 0.5f, -limitX, limitX);
                        }
                        if (type == InteractionEventType.DragEnd)
                        {
                            escapeCamera.commitedAxisX = escapeCamera.axisX;
                        }
                        else
                        {
                            rotationHintTimestamp = LevelTime.time;
                        }
                    }
                    if (escapeCamera.reference.cameraType == CameraType.LookYP40)
                    {
                        // Pitch is kept between 0 and 40 degrees, at 20 degrees per unit.
                        escapeCamera.axisY = Mathf.Clamp(escapeCamera.commitedAxisY + difference.y * 40.0f * 0.5f, 0.0f, 40.0f);
                        if (type == InteractionEventType.DragEnd)
                        {
                            escapeCamera.commitedAxisY = escapeCamera.axisY;
                        }
                        else
                        {
                            rotationHintTimestamp = LevelTime.time;
                        }
                    }
                    if (escapeCamera.reference.cameraType == CameraType.LookX360)
                    {
                        // Yaw wraps around, so a committed 350 plus 20 gives 10.
                        escapeCamera.axisX = Mathf.Repeat(escapeCamera.commitedAxisX + difference.x * 40.0f * 0.5f, 360.0f);
                        if (type == InteractionEventType.DragEnd)
                        {
                            escapeCamera.commitedAxisX = escapeCamera.axisX;
                        }
                        else
                        {
                            rotationHintTimestamp = LevelTime.time;
                        }
                    }
                }
            }
        }
        // The level sees Drag and DragEnd only when the camera did not take the drag.
        if ((!cameraMovementActive && (noCamera || (type != InteractionEventType.Drag && type != InteractionEventType.DragEnd))) || type == InteractionEventType.Update)
        {
            if (levelContainer.levelId - 1 < levelDelegates.Length)
            {
                levelDelegates[levelContainer.levelId - 1].processEvent(type);
            }
        }
    }
    
    /// <summary>
    /// Only the first call counts. It pushes the portal camera and locks the stack so back cannot
    /// leave it, clears the inventory, and records completion. Whether the level was already
    /// completed is read before the flag is set. Update then fades out and changes scene after 2 s.
    /// </summary>
    public static void finishLevel(Element portalCamera)
    {
        if (levelEndTimestamp > 0.0f)
        {
            return;
        }

		Menu.finishedLastLevelSignal = true;

        if (portalCamera != null)
        {
            pushCamera(portalCamera);
        }
        limitCameraStackFromHere();
        for (int i = 0; i < inventory.Length; i++)
		{
            Item item = inventory[i];
            if (item != null)
            {
                UnityEngine.Object.Destroy(item.gameObject);
                inventory[i] = null;
            }
		}
        levelEndTimestamp = LevelTime.time;
        levelAlreadyCompleted = PlayerSave.current.levelFinished[levelContainer.levelId - 1] != 0;
        PlayerSave.current.levelFinished[levelContainer.levelId - 1] = 1;
        PlayerSave.flush();
        AudioPlayer.stopSoundtrack();
        
        AudioPlayer.play2D(new Sound(AudioLib.portalEnter, false, 50.0f, 70.0f, 1.0f));
        UnityEngine.Analytics.Experimental.AnalyticsEvent.LevelComplete(levelNumber);
        
        if (levelNumber == 1)
        {
            GameServices.saveAchievement("ACHIEVEMENT_ID_FIRST_LEVEL");
        }

        // Counts finished levels in chapter mapping 2 for the nine-level and all-levels
        // achievements.
        int levelsFinished = 0;
        for (int i = 0; i < Menu.levelMapping[2].Length; ++i)
        {
            if (PlayerSave.current.levelFinished[Menu.levelMapping[2][i]-1] == 1)
            {
                levelsFinished++;
            }
        }

        if (levelsFinished == 9)
        {
            GameServices.saveAchievement("ACHIEVEMENT_ID_NINE_LEVELS");
        }

        if (levelsFinished == Menu.levelMapping[2].Length)
        {
            GameServices.saveAchievement("ACHIEVEMENT_ID_ALL_LEVELS");
        }
        
        WalkthroughSystem.destroy();
    }
}
