/*
 * Runs an aiming puzzle: rotators are turned by dragging, and each capsule fills according to how
 * many rotators point at it, relative to its height. The constructor takes the element arrays and
 * makes every rotator drag-priority and repeating. process is then called once per interaction
 * event. Up or DragEnd rotates the focused rotators, and Update recounts which rotator aims at
 * which capsule, moves the capsule states and checks for completion. Save and load stream the
 * arrays and flags in one fixed order, with load overwriting entries of the arrays already held.
 */
using UnityEngine;
using System.IO;
using UnityEngine.SceneManagement;


public class AimPuzzle
{

    Element[] rotators;
    Element[] capsules;

    int[] capsulesHeight;        // height of the capsule

    /// <summary>
    /// focusCount[i] is how many rotators aimed at capsule i during the latest Update. It is sized
    /// to the capsules in the constructor and zeroed at the start of each Update.
    /// </summary>
    int[] focusCount;

    /// <summary>
    /// Set once every capsule has committed on a non-animating Update; nothing in this class sets
    /// it back to false.
    /// </summary>
    public bool solved;
    public bool animating;

    /// <summary>
    /// True when every rotator aims at some capsule of height 2, or when no capsule has height 2;
    /// recomputed on each Update.
    /// </summary>
    public bool allPointedAtTwos;

    public AimPuzzle(Element[] rotators, Element[] capsules, int[] capsulesHeight)
    {
        this.rotators = rotators;
        this.capsules = capsules;
        this.capsulesHeight = capsulesHeight;

        this.focusCount = new int[capsules.Length];

        for (int i = 0; i < rotators.Length; i++)
        {
            rotators[i].dragPriority = true;
            rotators[i].repeatMode = RepeatMode.Repeat;
        }
    }

    /// <summary>
    /// Reads the fields in the order save writes them. Each block starts with a count, and -1 means
    /// the saved array was null, in which case the current array is kept. Entries are written into
    /// the arrays already allocated, so they must have at least as many slots as the saved count.
    /// </summary>
    public void load(BinaryReader reader)
    {
        int len = 0;

        // 0 rotators
        len = reader.ReadInt32();
        if (len != -1)
        {
            for (int i = 0; i < len; i++)
            {
                rotators[i] = CameraControls.readElement(reader);
            }
        }

        // 1 capsules
        len = reader.ReadInt32();
        if (len != -1)
        {
            for (int i = 0; i < len; i++)
            {
                capsules[i] = CameraControls.readElement(reader);
            }
        }

        // 2 capsulesHeight
        len = reader.ReadInt32();
        if (len != -1)
        {
            for (int i = 0; i < len; i++)
            {
                capsulesHeight[i] = reader.ReadInt32();
            }
        }

        // 3 focusCount
        len = reader.ReadInt32();
        if (len != -1)
        {
            for (int i = 0; i < len; i++)
            {
                focusCount[i] = reader.ReadInt32();
            }
        }

        solved = reader.ReadBoolean();
        animating = reader.ReadBoolean();

        allPointedAtTwos = reader.ReadBoolean();
    }

    /// <summary>
    /// Writes each array as its length followed by its entries, or -1 when the array is null, then
    /// the three flags; load depends on this exact order.
    /// </summary>
    public void save(BinaryWriter writer)
    {
        // rotators
        if (rotators == null)
        {
            writer.Write(-1);
        }
        else
        {
            writer.Write(rotators.Length);
            for (int i = 0; i < rotators.Length; i++)
            {
                CameraControls.writeElement(writer, rotators[i]);
            }
        }

        // capsules
        if (capsules == null)
        {
            writer.Write(-1);
        }
        else
        {
            writer.Write(capsules.Length);
            for (int i = 0; i < capsules.Length; i++)
            {
                CameraControls.writeElement(writer, capsules[i]);
            }
        }

        // capsulesHeight
        if (capsulesHeight == null)
        {
            writer.Write(-1);
        }
        else
        {
            writer.Write(capsulesHeight.Length);
            for (int i = 0; i < capsulesHeight.Length; i++)
            {
                writer.Write(capsulesHeight[i]);
            }
        }

        // focusCount
        if (focusCount == null)
        {
            writer.Write(-1);
        }
        else
        {
            writer.Write(focusCount.Length);
            for (int i = 0; i < focusCount.Length; i++)
            {
                writer.Write(focusCount[i]);
            }
        }

        writer.Write(solved);
        writer.Write(animating);

        writer.Write(allPointedAtTwos);
    }

    /// <summary>
    /// Handles one interaction event. animating is recomputed first from the capsules, and the
    /// Update branch checks for a solution only when that value is false.
    /// </summary>
    public void process(InteractionEventType type)
    {
        // check rotators animation
        animating = false;
        for (int i = 0; i < capsules.Length; i++)
        {
            if (LevelBase.isAnimating(capsules[i])) animating = true;
        }

        // Up & DragEnd events
        if (type == InteractionEventType.Up
            || type == InteractionEventType.DragEnd)
        {
            // rotators rotate
            for (int i = 0; i < rotators.Length; i++)
            {
                if (rotators[i].focused)
                {
                    // rotate
                    float yOffset = LevelBase.dragRotate(type, rotators[i], linear: false, multiplier: 1.8f);

                    // offset the animation state to cover the real time delay caused by dragRotate animation
                    LevelBase.stateOffset(rotators[i], yOffset * 0.5f, apply: true);
                }
            }

            // Forces animating true after a release, so a caller reading the field right after
            // this call treats the rotation as in progress; the next call recomputes it from the
            // capsules.
            animating = true;
        }

        // update state
        if (type == InteractionEventType.Update)
        {
            // reset focus count
            for (int i = 0; i < capsules.Length; i++)
            {
                this.focusCount[i] = 0;
            }

            // check rotator pointing at capsules; update count and state
            {
                // Starts true and is ANDed with each rotator's result, so a single rotator that
                // aims at no height-2 capsule makes it false; with no rotators it stays true.
                this.allPointedAtTwos = true;

                for (int ri = 0; ri < rotators.Length; ri++)
                {
                    bool pointedAtTwo = false;

                    for (int ci = 0; ci < capsules.Length; ci++)
                    {
                        // offset between rotator and capsule
                        Vector3 offset = capsules[ci].gameObject.transform.position - rotators[ri].gameObject.transform.position;

                        // project the offset onto the rotator's local plane
                        Vector3 offsetRD = Vector3.ProjectOnPlane(offset, rotators[ri].gameObject.transform.forward).normalized;

                        // calculate the cosine of the angle between the projected offset and the selecter's local right direction
                        float cosAngle = Vector3.Dot(offsetRD, -rotators[ri].gameObject.transform.right);

                        // debug
                        Debug.DrawRay(rotators[ri].gameObject.transform.position, offsetRD * 1.5f, Color.blue);
                        Debug.DrawRay(rotators[ri].gameObject.transform.position, -rotators[ri].gameObject.transform.right * 1.5f, Color.magenta);

                        // A rotator can aim at several capsules at once if they fall inside this
                        // cone, and each of them is counted.
                        if (cosAngle > 0.987f)      // 0.999 -> 2.568 deg; 0.993 -> 6.70 deg; 0.987 -> 9.25 deg
                        {
                            // count capsules under the rotator
                            this.focusCount[ci]++;

                            // check if pointed at taller capsules
                            if (capsulesHeight[ci] == 2)
                            {
                                pointedAtTwo = true;
                            }
                        }
                    }

                    this.allPointedAtTwos = this.allPointedAtTwos && pointedAtTwo;
                }
            }

            // post actions based on pointed states
            {
                // check capsules with height 2 and if pointed at
                bool pointed = false;
                // Each capsule moves toward the fraction of its height covered by aiming rotators.
                // A height-2 capsule aimed at by one rotator moves toward 0.5 and by two toward
                // 1.0, while a height-1 capsule aimed at once moves toward 1.0.
                for (int i = 0; i < capsules.Length; i++)
                {
                    // update capsules that are pointed by the rotators
                    LevelBase.stateTowards(capsules[i], (float)this.focusCount[i] / capsulesHeight[i], speed: 1.0f);

                    // check for existence of twos
                    if (capsulesHeight[i] == 2)
                    {
                        pointed = true;
                    }
                }

                // if there are no capsules of height 2, the condition holds trivially
                this.allPointedAtTwos = this.allPointedAtTwos || (!pointed);
            }

            // check solution states
            if (!animating)
            {
                // check animation state
                bool commitState = true;
                // Completion requires every capsule's commited value to reach 0.95. With no
                // capsules commitState stays true, and the puzzle solves on the first
                // non-animating Update.
                for (int i = 0; i < capsules.Length; i++)
                {
                    if (capsules[i].commited < 0.95f)
                    {
                        commitState = false;
                    }
                }

                // solve if animation done
                if (commitState && solved == false)
                {
                    solved = true;
                }
            }
        }
    }
}
