using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The running level's shared state (quests, items, movement sounds) and the element state
/// mechanics: timed animations of an element's state, rotator drags, hotspots and timers.
/// An animation moves current from currentAtStamp at direction per second, delay seconds after
/// stamp, until it reaches target; then direction is 0 and commited holds the settled value.
/// </summary>
public class LevelBase
{
    public static List<string> openQuests = new List<string>();
    public static string[] items;
    public static Element[] itemObjects;
    public static Element[] itemAltObjects;
    public static ItemTransformOffset[] itemTransforms = new ItemTransformOffset[0];
    /// <summary>Sounds played while the camera moves between two cameras; may be null.</summary>
    public static CameraPairSound[] movementSounds;

    /// <summary>One rotator step (a tap): a quarter turn.</summary>
    public const float rotateStep = 0.25f;
    /// <summary>Rotator animation speed in turns per second.</summary>
    public const float rotateSpeed = 1.0f;
    /// <summary>Drag length in screen-quad units that turns a rotator one step at multiplier 1.</summary>
    public const float dragStepLength = 10.0f;

    /// <summary>
    /// Starts animating e from its current state at direction per second after delay: to max (or
    /// min when direction is negative), or endlessly for RepeatMode.Repeat. With sound, plays
    /// e.soundActivate when the state is going to move.
    /// </summary>
    public static void stampNow(Element e, float direction = 1.0f, float delay = 0.0f, bool sound = true)
    {
        float target = e.repeatMode == RepeatMode.Repeat ? float.NaN : (direction > 0.0f ? e.max : e.min);
        if (sound && e.soundActivate != null && e.current != target)
        {
            AudioPlayer.play(e.soundActivate);
        }
        animate(e, target, direction, delay);
    }

    private static void animate(ConstraintState e, float target, float direction, float delay)
    {
        e.stamp = LevelTime.time;
        e.currentAtStamp = e.current;
        e.target = target;
        e.direction = direction;
        e.delay = delay;
    }

    /// <summary>
    /// Advances e's running animation to the current LevelTime (called each frame). When it
    /// reaches its target the state is clamped or wrapped into min..max, the animation stops and,
    /// with commit, commited takes the value. Syncs the highlight of material-animated elements.
    /// </summary>
    public static void stateAnimate01(Element e, bool commit)
    {
        if (e.direction == 0.0f)
        {
            return;
        }
        float t = LevelTime.time - e.stamp - e.delay;
        if (t < 0.0f)
        {
            return;
        }
        float next = e.currentAtStamp + e.direction * t;
        if (float.IsNaN(e.target))
        {
            e.current = limit(e, next);
        }
        else if (e.direction > 0.0f ? next >= e.target : next <= e.target)
        {
            e.current = limit(e, e.target);
            e.target = e.current;
            e.direction = 0.0f;
            if (commit)
            {
                e.commited = e.current;
            }
        }
        else
        {
            // Kept unwrapped until it settles, so the animation stays continuous.
            e.current = next;
        }
        if (e.animateMaterialTo != 0.0f)
        {
            syncHighlightMaterial(e);
        }
    }

    /// <summary>True while an animation of e runs or waits for its delay.</summary>
    public static bool isAnimating(Element e)
    {
        return e.direction != 0.0f;
    }

    /// <summary>
    /// Animates e towards value (clamped to min..max) at speed per second; keeps a running
    /// animation that already goes there, so it can be called every frame.
    /// </summary>
    public static void stateTowards(Element e, float value, float speed)
    {
        value = Mathf.Clamp(value, e.min, e.max);
        if (e.direction != 0.0f ? e.target == value : e.current == value)
        {
            return;
        }
        animate(e, value, value > e.current ? speed : -speed, 0.0f);
    }

    /// <summary>
    /// Returns e's state moved by offset. With apply the state takes it, and a running animation
    /// is shifted along by it (it still stops at its target).
    /// </summary>
    public static float stateOffset(Element e, float offset, bool apply)
    {
        float value = e.current + offset;
        if (e.direction == 0.0f)
        {
            value = limit(e, value);
        }
        if (apply)
        {
            e.current = value;
            e.currentAtStamp += offset;
        }
        return value;
    }

    /// <summary>
    /// Turns a rotator: a tap (Up) one step (rotateStep), a drag ending (DragEnd) by the drag's
    /// length along its main screen axis (right and up turn forward), dragStepLength screen-quad
    /// units per step times multiplier, rounded to whole steps unless linear. The turn adds to one
    /// still running and animates at rotateSpeed. Returns the state offset added.
    /// </summary>
    public static float dragRotate(InteractionEventType type, Element e, bool linear, float multiplier)
    {
        float offset = 0.0f;
        if (type == InteractionEventType.Up)
        {
            offset = rotateStep;
        }
        else if (type == InteractionEventType.DragEnd)
        {
            Vector3 drag = -CameraControls.difference;
            float length = Mathf.Abs(drag.x) >= Mathf.Abs(drag.y) ? drag.x : drag.y;
            float steps = length * multiplier / dragStepLength;
            offset = (linear ? steps : Mathf.Round(steps)) * rotateStep;
        }
        if (offset == 0.0f)
        {
            return 0.0f;
        }
        float from = e.direction != 0.0f && !float.IsNaN(e.target) ? e.target : e.current;
        float to = from + offset;
        if (e.repeatMode != RepeatMode.Repeat)
        {
            to = Mathf.Clamp(to, e.min, e.max);
        }
        animate(e, to, to > e.current ? rotateSpeed : -rotateSpeed, 0.0f);
        return to - from;
    }

    /// <summary>n hotspots evenly spaced over one turn: states i / n.</summary>
    public static Hotspot[] regularHotspots(int n)
    {
        Hotspot[] hotspots = new Hotspot[n];
        for (int i = 0; i < n; i++)
        {
            hotspots[i] = new Hotspot(i / (float)n);
        }
        return hotspots;
    }

    /// <summary>Index of the hotspot e's state rests on (within 0.001), or -1 between hotspots.</summary>
    public static int selectedHotspot(Element e, Hotspot[] hotspots)
    {
        for (int i = 0; i < hotspots.Length; i++)
        {
            if (Mathf.Abs(shortestOffset(e, e.current, hotspots[i].state)) <= 0.001f)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Moves e's state towards the hotspot by at most maxDelta (the short way round for Repeat),
    /// stopping a running animation; commits the hotspot's state on arrival.
    /// </summary>
    public static void moveTowardsHotspot(Element e, Hotspot hotspot, float maxDelta)
    {
        float goal = e.current + shortestOffset(e, e.current, hotspot.state);
        e.direction = 0.0f;
        e.current = Mathf.MoveTowards(e.current, goal, maxDelta);
        if (e.current == goal)
        {
            e.current = limit(e, goal);
            e.target = e.current;
            e.commited = e.current;
        }
    }

    /// <summary>Sets e's state range; NaN gives the default 0 (min) and 1 (max).</summary>
    public static void boundsSet(Element e, float min, float max)
    {
        e.min = float.IsNaN(min) ? 0.0f : min;
        e.max = float.IsNaN(max) ? 1.0f : max;
    }

    /// <summary>Sets the material's "_Highlight" from originalHighlight (state 0) to animateMaterialTo (state 1).</summary>
    public static void syncHighlightMaterial(Element e)
    {
        e.gameObject.GetComponent<MeshRenderer>().material.SetFloat("_Highlight", Mathf.Lerp(e.originalHighlight, e.animateMaterialTo, e.current));
    }

    public static bool closeEnough(float a, float b, float tolerance)
    {
        return Mathf.Abs(a - b) <= tolerance;
    }

    /// <summary>Starts a timer now. A timer is a LevelTime stamp; negative means stopped.</summary>
    public static void stampTimer(ref float timer)
    {
        timer = LevelTime.time;
    }

    public static bool timerActive(float timer)
    {
        return timer >= 0.0f;
    }

    public static float timeElapsedTimer(float timer)
    {
        return LevelTime.time - timer;
    }

    /// <summary>True once a running timer has run for duration; with stop the timer is then stopped.</summary>
    public static bool waitForTimer(ref float timer, float duration, bool stop)
    {
        if (timer < 0.0f || LevelTime.time - timer < duration)
        {
            return false;
        }
        if (stop)
        {
            timer = -1.0f;
        }
        return true;
    }

    /// <summary>value clamped into min..max, or wrapped into it for RepeatMode.Repeat.</summary>
    private static float limit(ConstraintState e, float value)
    {
        if (e.repeatMode == RepeatMode.Repeat)
        {
            return e.min + Mathf.Repeat(value - e.min, e.max - e.min);
        }
        return Mathf.Clamp(value, e.min, e.max);
    }

    /// <summary>to - from, the short way round for RepeatMode.Repeat.</summary>
    private static float shortestOffset(ConstraintState e, float from, float to)
    {
        float offset = to - from;
        if (e.repeatMode == RepeatMode.Repeat)
        {
            float range = e.max - e.min;
            offset = Mathf.Repeat(offset + range * 0.5f, range) - range * 0.5f;
        }
        return offset;
    }
}
