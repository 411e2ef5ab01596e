// Stand-in for the Unity engine (UnityEngine): AudioSource keeps what it was told to play; nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float time { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>The clips played as one-shots, in order (what the stand-in keeps of what it was told).</summary>
        public System.Collections.Generic.List<AudioClip> oneShots { get; } = new();
        float started;
        public void Play() { isPlaying = clip != null; time = 0; started = Time.time; }
        /// <summary>
        /// The delay is ignored and playback starts at once; Unity starts the clip after delay
        /// seconds.
        /// </summary>
        public void PlayDelayed(float delay) => Play();
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = clip != null; }
        /// <summary>
        /// Only appends the clip to oneShots and ignores volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { if (c != null) oneShots.Add(c); }
        /// <summary>
        /// Does nothing here; Unity plays the clip from a temporary source placed at the position.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip c, Vector3 position, float volume = 1f) { }
        internal override void EngineUpdate(float dt)
        {
            if (!isPlaying || clip == null) return;
            time += dt * Mathf.Abs(pitch);
            if (time >= clip.length) { if (loop) time %= clip.length; else isPlaying = false; }
        }
    }
    public class AudioListener : Behaviour { public static float volume { get; set; } = 1f; public static bool pause { get; set; } }
}
