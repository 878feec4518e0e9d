/*
 * Keeps the game's shared audio clips in static fields, which one call to load fills from
 * Resources by name. AudioPlayer.init copies soundtrack1 and soundtrack2 into its playlist, so
 * load has to run first or that list holds nulls.
 */
using UnityEngine;

/// <summary>
/// The game's shared clips, loaded from Resources by name.
/// </summary>
public static class AudioLib
{
    public static AudioClip notePickup;
    public static AudioClip itemPickup;
    public static AudioClip jarBreak;
    public static AudioClip itemSelect;
    public static AudioClip itemDeselect;
    public static AudioClip portalEnter;
    public static AudioClip soundtrack1;
    public static AudioClip soundtrack2;

    /// <summary>
    /// A name with no matching clip in Resources leaves its field null.
    /// </summary>
    public static void load()
    {
        notePickup = Resources.Load<AudioClip>("notePickup");
        itemPickup = Resources.Load<AudioClip>("itemPickup");
        jarBreak = Resources.Load<AudioClip>("jarBreak");
        itemSelect = Resources.Load<AudioClip>("itemSelect");
        itemDeselect = Resources.Load<AudioClip>("itemDeselect");
        portalEnter = Resources.Load<AudioClip>("portalEnter");
        soundtrack1 = Resources.Load<AudioClip>("soundtrack1");
        soundtrack2 = Resources.Load<AudioClip>("soundtrack2");
    }
}
