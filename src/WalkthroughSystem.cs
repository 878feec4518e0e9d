using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Plays a quest's walkthrough from Resources/Walkthroughs/Level{levelId}_{quest}.txt through the
/// help pointer and the walkthrough inventory slots. One step per line (blank lines and lines
/// starting with # are skipped): "time x y z finger [slots [selected]]" — time in seconds from the
/// start; the pointer's world position, gliding to the next step's; finger a FingerState name
/// (None hides the pointer); slots a comma list of LevelBase.itemAltObjects indices per slot (-1
/// empty, "-" all empty); selected the highlighted slot (-1 none). The last line's time ends it.
/// A line "cam NAME" shows the following steps from camera element NAME (the main camera is placed
/// at its pose while they play); the pointer glides only to a next step seen from the same camera.
/// </summary>
public static class WalkthroughSystem
{
    private const int SLOT_COUNT = 6;

    private class Step
    {
        public float time;
        public Vector3 position;
        public FingerState finger;
        public int[] items;
        public int selected;
        public string camera;
    }

    private static List<Step> steps = new List<Step>();
    private static string walkthroughName = string.Empty;
    private static bool playing = false;
    private static float time = 0.0f;
    private static int stepIndex = -1;
    private static Transform owner = null;

    /// <summary>A missing file leaves no steps, so play does nothing.</summary>
    public static void loadWalkthrough(int levelId, string quest)
    {
        steps.Clear();
        string cameraName = string.Empty;
        walkthroughName = "Level" + levelId + "_" + quest;
        TextAsset asset = Resources.Load<TextAsset>("Walkthroughs/" + walkthroughName);
        if (asset == null)
        {
            Debug.Log("No walkthrough: " + walkthroughName);
            return;
        }
        foreach (string rawLine in asset.text.Split('\n'))
        {
            string line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (f[0] == "cam")
            {
                cameraName = f[1];
                continue;
            }
            Step step = new Step();
            step.camera = cameraName;
            step.time = parse(f[0]);
            step.position = new Vector3(parse(f[1]), parse(f[2]), parse(f[3]));
            step.finger = (FingerState)Enum.Parse(typeof(FingerState), f[4]);
            step.items = new int[SLOT_COUNT];
            string[] slots = f.Length > 5 && f[5] != "-" ? f[5].Split(',') : new string[0];
            for (int i = 0; i < SLOT_COUNT; i++)
            {
                step.items[i] = i < slots.Length ? int.Parse(slots[i]) : -1;
            }
            step.selected = f.Length > 6 ? int.Parse(f[6]) : -1;
            steps.Add(step);
        }
    }

    public static void play()
    {
        if (steps.Count == 0)
        {
            return;
        }
        playing = true;
        time = 0.0f;
        stepIndex = -1;
        owner = null;
        Debug.Log("Playing walkthrough: " + walkthroughName);
    }

    /// <summary>Ends the walkthrough and hides the pointer.</summary>
    public static void stop()
    {
        if (!playing)
        {
            return;
        }
        playing = false;
        CameraControls.syncWalkthroughPointer(Vector3.zero, FingerState.None);
        Debug.Log("Walkthrough stopped");
    }

    public static bool isPlaying()
    {
        return playing;
    }

    /// <summary>
    /// Advances the walkthrough by the frame time and places the camera at the step's camera
    /// element (CameraControls places it again each frame, so nothing is left once it stops).
    /// Only the camera is used: a walkthrough left playing by a previous level (another camera)
    /// is stopped.
    /// </summary>
    public static void update(Transform camera, Item[] inventory, int selectedItem, FingerState finger, Vector3 screenQuadHitPoint, bool pointerOverUI)
    {
        if (!playing)
        {
            return;
        }
        if (ReferenceEquals(owner, null))
        {
            owner = camera;
        }
        else if (!ReferenceEquals(owner, camera))
        {
            stop();
            return;
        }
        time += Time.deltaTime;
        Step last = steps[steps.Count - 1];
        if (time >= last.time)
        {
            stop();
            return;
        }
        int index = stepIndex;
        while (index + 1 < steps.Count && steps[index + 1].time <= time)
        {
            index++;
        }
        if (index < 0)
        {
            return;
        }
        if (index != stepIndex)
        {
            stepIndex = index;
            CameraControls.syncWalkthroughItems(steps[index].items, steps[index].selected);
        }
        Step step = steps[index];
        Step next = steps[index + 1];
        for (int i = 0; i < CameraControls.elementCount; i++)
        {
            if (CameraControls.elements[i].name == step.camera)
            {
                camera.position = CameraControls.elements[i].gameObject.transform.position;
                camera.rotation = CameraControls.elements[i].gameObject.transform.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f);
                break;
            }
        }
        float progress = next.time > step.time ? (time - step.time) / (next.time - step.time) : 1.0f;
        Vector3 target = next.camera == step.camera ? next.position : step.position;
        CameraControls.syncWalkthroughPointer(Vector3.Lerp(step.position, target, progress), step.finger);
    }

    /// <summary>Nothing is drawn here; the walkthrough shows through the pointer and slots.</summary>
    public static void gui()
    {
    }

    /// <summary>Stops and forgets the loaded walkthrough (the level is over).</summary>
    public static void destroy()
    {
        stop();
        steps.Clear();
    }

    private static float parse(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
