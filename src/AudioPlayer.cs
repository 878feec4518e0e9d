using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays sounds and the soundtrack playlist. Every play logs "Playing sound: CLIP" (plus the object
/// for 3D sources) so the log shows which sounds play.
/// </summary>
public static class AudioPlayer
{
    public static AudioClip[] gameSoundtracks;
    /// <summary>The source of the soundtrack; its clip is the current track.</summary>
    public static AudioSource soundtrackSource;

    private static GameObject root;
    private static List<AudioSource> sources2D = new List<AudioSource>();
    private static AudioClip[] soundtracks;
    private static int soundtrackIndex;

    /// <summary>Creates the object holding the soundtrack and 2D sources unless it still exists.</summary>
    public static void init()
    {
        gameSoundtracks = new AudioClip[] { AudioLib.soundtrack1, AudioLib.soundtrack2 };
        if (root != null)
        {
            return;
        }
        root = new GameObject("AudioPlayer");
        soundtrackSource = root.AddComponent<AudioSource>();
        sources2D.Clear();
        soundtracks = null;
    }

    /// <summary>Plays the tracks in order from the first, wrapping after the last.</summary>
    public static void playSoundtracks(AudioClip[] tracks)
    {
        soundtracks = tracks;
        soundtrackIndex = 0;
        soundtrackSource.clip = tracks[0];
        soundtrackSource.Play();
        Debug.Log("Playing soundtrack: " + tracks[0].name);
    }

    public static void stopSoundtrack()
    {
        soundtracks = null;
        soundtrackSource.Stop();
        Debug.Log("Soundtrack stopped");
    }

    /// <summary>Starts the next track when the current one has ended.</summary>
    public static void update()
    {
        if (soundtracks != null && !soundtrackSource.isPlaying)
        {
            soundtrackIndex = (soundtrackIndex + 1) % soundtracks.Length;
            soundtrackSource.clip = soundtracks[soundtrackIndex];
            soundtrackSource.Play();
        }
    }

    /// <summary>Adds a positional source for the sound on target; it does not play yet.</summary>
    public static void create3DSource(Sound sound, GameObject target)
    {
        sound.source = target.AddComponent<AudioSource>();
        setup(sound, 1.0f);
    }

    public static void play(Sound sound)
    {
        sound.clipIndex = 0;
        sound.source.Play();
        Debug.Log("Playing sound: " + sound.clip.name + (sound.source.spatialBlend > 0.0f ? " at " + sound.source.gameObject.name : ""));
    }

    /// <summary>Plays a non-positional sound on an idle pooled source.</summary>
    public static void play2D(Sound sound)
    {
        AudioSource source = sources2D.Find(s => !s.isPlaying);
        if (source == null)
        {
            source = root.AddComponent<AudioSource>();
            sources2D.Add(source);
        }
        sound.source = source;
        setup(sound, 0.0f);
        play(sound);
    }

    public static float getSoundMaxVolume(Sound sound, int clipIndex)
    {
        return sound.volume;
    }

    private static void setup(Sound sound, float spatialBlend)
    {
        AudioSource source = sound.source;
        source.clip = sound.clip;
        source.volume = sound.volume;
        source.loop = sound.loop;
        source.spatialBlend = spatialBlend;
    }
}
