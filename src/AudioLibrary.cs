using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// A list of sounds looked up by name. AudioManager plays from one library for sound effects and
/// one for music; playlists keep their own library and pass its names to AudioManager.
/// </summary>
[CreateAssetMenu(fileName = "AudioLibrary", menuName = "Audio/Audio Library")]
public class AudioLibrary : ScriptableObject
{
    [System.Serializable]
    public class Sound
    {
        /// <summary>
        /// The key callers pass to AudioManager, also shown as the music title.
        /// </summary>
        public string name;
        public AudioClip clip;
        [Range(0f, 1f)] public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        /// <summary>
        /// The mixer channel (Sfx, Music, Ui) whose volume Settings_Manager controls.
        /// </summary>
        public AudioMixerGroup mixerGroup;
    }

    public List<Sound> sounds = new List<Sound>();

    /// <summary>
    /// Returns the first sound with that name, or null.
    /// </summary>
    public Sound GetSound(string _name)
    {
        return sounds.Find(sound => sound.name == _name);
    }
}
