using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Records the presses CameraControls reports to a text file (recordFile), or plays a recorded file
/// back (playbackFile) through CameraControls' recorded-input paths. One step per line:
/// "delay kind uiElement x y [x y ...]" — delay in seconds since the previous step's press; kind
/// tap, drag (the press moved) or note (the open note was closed); uiElement a UiElements name;
/// then the press, drag and release points in viewport coordinates. Lines starting with # are
/// skipped. Set the file before the level scene holding this component loads.
/// </summary>
public class TestRecorder : MonoBehaviour
{
    /// <summary>One recorded press: the points from press to release.</summary>
    public class Step
    {
        public Vector3[] stepClickLocations;
        public float delay;
        public bool isDragStart;
        public UiElements uiElement;
    }

    /// <summary>When set, the recorder writes the session to this file.</summary>
    public static string recordFile = null;
    /// <summary>When set, the recorder plays this file back (it wins over recordFile).</summary>
    public static string playbackFile = null;

    public static TestRecorder instance = null;
    public static bool isRecording = false;
    public static bool isPlayback = false;
    public static Step currentStep = null;
    public static Vector3 mouseStartPosition = Vector3.zero;
    public static List<Vector3> mouseDragPosition = new List<Vector3>();
    public static Vector3 mouseEndPosition = Vector3.zero;
    public static UiElements uiElement = UiElements.None;

    private static Queue<Step> steps = new Queue<Step>();
    private static float lastStepTime = 0.0f;
    private bool noteWasOpen = false;

    void Awake()
    {
        instance = this;
        mouseDragPosition.Clear();
        uiElement = UiElements.None;
        lastStepTime = Time.time;
        steps.Clear();
        if (playbackFile != null)
        {
            foreach (string rawLine in File.ReadAllLines(playbackFile))
            {
                string line = rawLine.Trim();
                if (line.Length > 0 && !line.StartsWith("#"))
                {
                    steps.Enqueue(parseStep(line));
                }
            }
            Debug.Log("Playing back " + steps.Count + " steps from " + playbackFile);
            isPlayback = steps.Count > 0;
            if (isPlayback)
            {
                currentStep = steps.Dequeue();
            }
        }
        else if (recordFile != null)
        {
            File.WriteAllText(recordFile, "# delay kind uiElement x y [x y ...] (viewport points)\n");
            isRecording = true;
            Debug.Log("Recording input to " + recordFile);
        }
    }

    /// <summary>
    /// While recording, closing the note is written as a note step: playback closes the note in
    /// its place.
    /// </summary>
    void Update()
    {
        if (!isRecording)
        {
            return;
        }
        bool noteOpen = InGameUI.note != null && InGameUI.note.gameObject.activeSelf;
        if (noteWasOpen && !noteOpen)
        {
            writeStep(Time.time - lastStepTime, "note", new Vector3[] { mouseEndPosition });
        }
        noteWasOpen = noteOpen;
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
            isRecording = false;
            isPlayback = false;
        }
    }

    /// <summary>Moves playback to the next step; playback ends after the last.</summary>
    public static void PrepareNextStep()
    {
        if (steps.Count > 0)
        {
            currentStep = steps.Dequeue();
        }
        else if (isPlayback)
        {
            isPlayback = false;
            Debug.Log("Playback finished");
        }
    }

    /// <summary>Writes the press just released: start, drag and end positions.</summary>
    public static void RecordStep(float delay)
    {
        List<Vector3> points = new List<Vector3>();
        points.Add(mouseStartPosition);
        points.AddRange(mouseDragPosition);
        points.Add(mouseEndPosition);
        writeStep(delay, mouseDragPosition.Count > 0 ? "drag" : "tap", points.ToArray());
        mouseDragPosition.Clear();
        uiElement = UiElements.None;
    }

    private static void writeStep(float delay, string kind, Vector3[] points)
    {
        StringBuilder line = new StringBuilder();
        line.Append(format(delay)).Append(' ').Append(kind).Append(' ').Append(uiElement);
        foreach (Vector3 point in points)
        {
            line.Append(' ').Append(format(point.x)).Append(' ').Append(format(point.y));
        }
        File.AppendAllText(recordFile, line.Append('\n').ToString());
        lastStepTime = Time.time;
    }

    private static Step parseStep(string line)
    {
        string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        Step step = new Step();
        step.delay = parse(f[0]);
        step.isDragStart = f[1] == "drag";
        step.uiElement = (UiElements)Enum.Parse(typeof(UiElements), f[2]);
        step.stepClickLocations = new Vector3[(f.Length - 3) / 2];
        for (int i = 0; i < step.stepClickLocations.Length; i++)
        {
            step.stepClickLocations[i] = new Vector3(parse(f[3 + i * 2]), parse(f[4 + i * 2]), 0.0f);
        }
        return step;
    }

    private static string format(float value)
    {
        return value.ToString(CultureInfo.InvariantCulture);
    }

    private static float parse(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
