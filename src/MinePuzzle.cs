/*
 * Runs a toggle puzzle where selecting buttons lights pipes made of groups of light elements. The
 * constructor sets initial material targets and precomputes each pipe's midpoint and an empty
 * adjacency list. registerSolution must supply the expected count per pipe before the solution
 * check runs. On Up, process flips focused buttons, rebuilds for each pipe the list of selected
 * buttons near its midpoint and lights that many of its elements; on a non-animating Update it
 * compares those counts with the registered solution. Save and load stream every field in one
 * fixed order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine.SceneManagement;

public class MinePuzzle
{
    Element[] buttons;          // button generators
    /// <summary>
    /// lights[l] is one pipe, a group of light elements taken in index order; the first
    /// adjacents[l].Count of them are lit.
    /// </summary>
    Element[][] lights;          // light generators
    /// <summary>
    /// Average position of each pipe's lights, the point that button distances are measured from.
    /// </summary>
    Vector3[] lightsMid;
    bool[] selections;      // which buttons have been selected
    /// <summary>
    /// Expected number of adjacent selected buttons per pipe, indexed like lights; set only through
    /// registerSolution.
    /// </summary>
    int[] solutions;        // solution state cache
    /// <summary>
    /// adjacents[l] holds the indices of selected buttons near pipe l. It is rebuilt on each Up and
    /// kept between events.
    /// </summary>
    List<int>[] adjacents;
    public bool solved;
    public bool animating;
    /// <summary>
    /// Distance from a pipe midpoint within which a selected button counts as adjacent.
    /// </summary>
    float distAdjMin;

    public MinePuzzle(Element[] buttons, Element[][] lights, float distAdjMin)
    {
        this.buttons = buttons;
        this.lights = lights;

        // state
        solved = false;
        animating = false;

        // config
        this.distAdjMin = distAdjMin;

        // data structures
        this.lightsMid = new Vector3[lights.Length];
        this.adjacents = new List<int>[lights.Length];
        this.selections = new bool[buttons.Length];

        // init button state
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].animateMaterialTo = 1.0f;
        }

        // init pipe states
        for (int l = 0; l < lights.Length; l++)
        {
            for (int j = 0; j < lights[l].Length; j++)
            {
                lights[l][j].animateMaterialTo = 2.0f;
            }
        }

        // calculate pipe midpoints
        for (int l = 0; l < lights.Length; l++)
        {
            Vector3 mid = Vector3.zero;
            for (int j = 0; j < lights[l].Length; j++)
            {
                mid += lights[l][j].gameObject.transform.position;
            }

            // With one light the division changes nothing, so this branch matters for an empty
            // group: mid stays Vector3.zero instead of being divided by zero.
            if (lights[l].Length >= 2)
            {
                this.lightsMid[l] = mid / lights[l].Length;
            }
            else
            {
                this.lightsMid[l] = mid;
            }
        }

        for (int l = 0; l < lights.Length; l++)
        {
            this.adjacents[l] = new List<int>();
        }
    }

    /// <summary>
    /// Reads the fields in save's order, and a -1 count keeps the current array. Arrays other than
    /// adjacents are filled in place, so they must already be allocated large enough, and solutions
    /// must be registered before it is loaded.
    /// </summary>
    public void load(BinaryReader reader)
    {
        int len = 0;

        // 0 buttons
        len = reader.ReadInt32();
        if (len != -1)
        {
            for (int i = 0; i < len; i++)
            {
                buttons[i] = CameraControls.readElement(reader);
            }
        }

        // 1 lights
        len = reader.ReadInt32();
        if (len != -1)
        {
            // The saved count is the number of pipes and no per-pipe counts are stored, so the
            // lights are read back using the current jagged shape.
            for (int l = 0; l < lights.Length; l++)
            {
                for (int j = 0; j < lights[l].Length; j++)
                {
                    lights[l][j] = CameraControls.readElement(reader);
                }
            }
        }

        // 2 lightsMid
        len = reader.ReadInt32();
        if (len != -1)
        {
            for (int i = 0; i < len; i++)
            {
                lightsMid[i] = UnityUtils.readVector3(reader);
            }
        }

        // 3 selections
        len = reader.ReadInt32();
        if (len != -1)
        {
            for (int i = 0; i < len; i++)
            {
                selections[i] = reader.ReadBoolean();
            }
        }

        // 4 solutions
        len = reader.ReadInt32();
        if (len != -1)
        {
            for (int i = 0; i < len; i++)
            {
                solutions[i] = reader.ReadInt32();
            }
        }

        solved = reader.ReadBoolean();
        animating = reader.ReadBoolean();

        distAdjMin = reader.ReadSingle();

        // adjacents is the only array reallocated here. It is sized from the saved count, and each
        // list is rebuilt from its own length prefix.
        int adjacentLength = reader.ReadInt32();
        Debug.Log("L " + adjacentLength);
        adjacents = new List<int>[adjacentLength];
        for (int l = 0; l < adjacentLength; l++)
        {
            int listLength = reader.ReadInt32();
            Debug.Log("L2 " + listLength);
            adjacents[l] = new List<int>();
            for (int j = 0; j < listLength; j++)
            {
                adjacents[l].Add(reader.ReadInt32());
            }
        }
    }

    /// <summary>
    /// Writes each array as its length then its entries, or -1 when null, followed by the flags,
    /// distAdjMin and the adjacency lists, each prefixed by its count.
    /// </summary>
    public void save(BinaryWriter writer)
    {
        // buttons
        if (buttons == null)
        {
            writer.Write(-1);
        }
        else
        {
            writer.Write(buttons.Length);
            for (int i = 0; i < buttons.Length; i++)
            {
                CameraControls.writeElement(writer, buttons[i]);
            }
        }

        // lights
        if (lights == null)
        {
            writer.Write(-1);
        }
        else
        {
            writer.Write(lights.Length);
            for (int l = 0; l < lights.Length; l++)
            {
                for (int j = 0; j < lights[l].Length; j++)
                {
                    CameraControls.writeElement(writer, lights[l][j]);
                }
            }
        }

        // lightsMid
        if (lightsMid == null)
        {
            writer.Write(-1);
        }
        else
        {
            writer.Write(lightsMid.Length);
            for (int i = 0; i < lightsMid.Length; i++)
            {
                UnityUtils.writeVector3(writer, lightsMid[i]);
            }
        }

        // selections
        if (selections == null)
        {
            writer.Write(-1);
        }
        else
        {
            writer.Write(selections.Length);
            for (int i = 0; i < selections.Length; i++)
            {
                writer.Write(selections[i]);
            }
        }

        // solutions
        if (solutions == null)
        {
            writer.Write(-1);
        }
        else
        {
            writer.Write(solutions.Length);
            for (int i = 0; i < solutions.Length; i++)
            {
                writer.Write(solutions[i]);
            }
        }

        writer.Write(solved);
        writer.Write(animating);
        writer.Write(distAdjMin);

        writer.Write(adjacents.Length);
        Debug.Log("WL " + adjacents.Length);
        for (int l = 0; l < adjacents.Length; l++)
        {
            writer.Write(adjacents[l].Count);
            Debug.Log("WL2 " + adjacents[l].Count);
            for (int j = 0; j < adjacents[l].Count; j++)
            {
                writer.Write(adjacents[l][j]);
            }
        }
    }

    /// <summary>
    /// Main mechanics of the interaction process.
    /// <param name="type">The interation event type, ie, touch up, drag start, etc</param>
    /// </summary>
    public void process(InteractionEventType type)
    {
        // don't process input if solved
        if (solved) return;

        // check animation
        animating = false;
        // animating is recomputed from the buttons only.
        for (int i = 0; i < buttons.Length; i++)
        {
            if (LevelBase.isAnimating(buttons[i])) animating = true;
        }


        // process input
        if (type == InteractionEventType.Up)
        {

            // find buttons on focus
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i].focused)
                {
                    // Tapping a focused button flips its selection; a selected button is stamped
                    // with 2.0 and a deselected one with -2.0.
                    selections[i] = !selections[i];
                    if (selections[i])
                    {
                        LevelBase.stampNow(buttons[i], 2.0f);
                    }
                    else
                    {
                        LevelBase.stampNow(buttons[i], -2.0f);
                    }
                }
            }

            // reset pipe adjacency
            for (int l = 0; l < lights.Length; l++)
            {
                // Adjacency is rebuilt from scratch on every Up, so entries left from earlier
                // selections are dropped.
                adjacents[l].Clear();
            }

            // find pipe adjacency data
            for (int l = 0; l < lights.Length; l++)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (selections[i])
                    {
                        Vector3 buttonToPipeMid = buttons[i].gameObject.transform.position - lightsMid[l];
                        // A button counts when it is strictly closer than distAdjMin, or when
                        // LevelBase.closeEnough accepts the distance against distAdjMin with the
                        // 1.0 argument. A button near two pipes is added to both.
                        if (LevelBase.closeEnough(buttonToPipeMid.magnitude, distAdjMin, 1.0f) || buttonToPipeMid.magnitude < distAdjMin)
                        {
                            adjacents[l].Add(i);
                        }
                    }
                }
            }

            // apply pipe adjacency
            for (int l = 0; l < lights.Length; l++)
            {
                for (int j = 0; j < lights[l].Length; j++)
                {
                    // Lights the first adjacents[l].Count elements of pipe l and darkens the rest;
                    // if more buttons are adjacent than the pipe has lights, every light is
                    // darkened. For a pipe of 3 lights with 2 adjacent buttons, lights 0 and 1 get
                    // 2.0 and light 2 gets -2.0; with 4 adjacent, all three get -2.0.
                    if ((j < adjacents[l].Count)
                        && (lights[l].Length >= adjacents[l].Count))
                    {
                        LevelBase.stampNow(lights[l][j], 2.0f);
                    }
                    else
                    {
                        LevelBase.stampNow(lights[l][j], -2.0f);
                    }
                }
            }
        }

        // Checked only while no button animates. It uses the adjacency left by the latest Up, and
        // the puzzle is solved when every pipe's count equals solutions[l]. Once solved, the early
        // return above ignores all further events.
        if (type == InteractionEventType.Update && !animating)
        {
            // check for solution
            this.solved = true;
            for (int l = 0; l < lights.Length; l++)
            {
                if (adjacents[l].Count != solutions[l])
                {
                    this.solved = false;
                }
            }
        }
    }

    /// <summary>
    /// Stores the array reference as given; it needs at least one entry per pipe before a
    /// non-animating Update.
    /// </summary>
    public void registerSolution(int[] solutions)
    {
        this.solutions = solutions;
    }
}
