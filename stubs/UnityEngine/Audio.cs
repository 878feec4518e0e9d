// Stand-in for the game engine: audio clips and sources (a device stand-in that keeps play state, no sound).
namespace UnityEngine
{
    /// <summary>A sound asset; placeholder clips last 1 second.</summary>
    public class AudioClip : Object
    {
        public float length { get; } = 1.0f;
    }

    /// <summary>Plays a clip: keeps play state and time; a non-loop source stops after its clip's length.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1.0f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>Playback position in seconds.</summary>
        public float time { get; set; }

        public void Play()
        {
            time = 0;
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        /// <summary>Moves playback on by deltaTime (called by the frame loop).</summary>
        internal void advance(float deltaTime)
        {
            if (!isPlaying) return;
            time += deltaTime;
            if (clip != null && time < clip.length) return;
            if (loop && clip != null) time %= clip.length;
            else Stop();
        }
    }
}
