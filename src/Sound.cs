using UnityEngine;

/// <summary>
/// A clip with its playback settings; source is the AudioSource it plays on (set by
/// AudioPlayer.create3DSource or play2D) and clipIndex the clip last played (-1 before any play).
/// </summary>
public class Sound
{
    public AudioClip clip;
    public float volume = 1.0f;
    public bool loop = false;
    public AudioSource source = null;
    public int clipIndex = -1;

    public Sound(AudioClip clip, float volume)
    {
        this.clip = clip;
        this.volume = volume;
    }

    /// <summary>minDistance/maxDistance (the 3D rolloff range) are not kept: nothing reads them.</summary>
    public Sound(AudioClip clip, bool loop, float minDistance, float maxDistance, float volume)
    {
        this.clip = clip;
        this.loop = loop;
        this.volume = volume;
    }

    public bool isPlaying()
    {
        return source != null && source.isPlaying;
    }
}
