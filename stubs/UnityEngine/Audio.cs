// Stand-in for the Unity engine: audio timing only (no sound). A source plays from Play until its
// clip's length over its pitch has passed, unless it loops; with playOnAwake it plays when its object wakes.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake;
        bool playing;
        double playedAt;

        void Awake()
        {
            if (playOnAwake) Play();
        }

        public void Play()
        {
            playing = clip != null && isActiveAndEnabled;
            playedAt = Time.now;
        }

        public void Stop()
        {
            playing = false;
        }

        public bool isPlaying
        {
            get { return playing && isActiveAndEnabled && (loop || Time.now - playedAt < clip.length / Mathf.Abs(pitch)); }
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
