using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Persistent singleton that plays sounds by name. A sound played on an object gets its own
/// AudioSource on that object, reused by later calls with the same name; music plays through the
/// AudioSource on this object.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    [SerializeField] private AudioLibrary soundLibrary;
    [SerializeField] private AudioLibrary musicLibrary;
    /// <summary>
    /// Taken from this object, or added, when not assigned. ButtonFeedback.StopMusic destroys it;
    /// the next music call adds a new one.
    /// </summary>
    [SerializeField] private AudioSource musicSource;

    /// <summary>
    /// Every source made by PlaySound, with the name of the sound it plays.
    /// </summary>
    private readonly List<(string name, AudioSource source)> sources = new List<(string name, AudioSource source)>();
    private Coroutine musicFade;

    /// <summary>
    /// False while no music source exists, so a playlist starts its next track.
    /// </summary>
    public bool IsMusicPlaying => musicSource != null && musicSource.isPlaying;

    /// <summary>
    /// A second copy destroys itself, so the first one and its libraries are kept across scenes.
    /// </summary>
    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    #region Sounds

    public bool HasSound(string _name)
    {
        return soundLibrary != null && soundLibrary.GetSound(_name) != null;
    }

    /// <summary>
    /// With _overlap, the clip is played as a one-shot over whatever that source already plays
    /// (shots, clicks). Without it, the sound starts only if it is not already playing on that
    /// object, so calling it every frame keeps one sound going (the XP bar).
    /// </summary>
    public void PlaySound(string _name, GameObject _target, bool _overlap = false)
    {
        AudioLibrary.Sound sound = FindSound(_name);
        if (sound == null) return;

        AudioSource source = GetOrCreateSource(sound, _target);
        if (_overlap)
        {
            source.PlayOneShot(sound.clip);
        }
        else if (!source.isPlaying)
        {
            source.Play();
        }
    }

    /// <summary>
    /// Plays from a temporary object placed at _position, destroyed once the clip has ended.
    /// </summary>
    public void PlaySoundAtLocation(string _name, Vector3 _position)
    {
        AudioLibrary.Sound sound = FindSound(_name);
        if (sound == null) return;

        GameObject holder = new GameObject("Sound_" + _name);
        holder.transform.position = _position;
        AudioSource source = holder.AddComponent<AudioSource>();
        ApplySound(source, sound);
        source.spatialBlend = 1f;
        source.Play();
        Destroy(holder, sound.clip != null ? sound.clip.length : 0f);
    }

    /// <summary>
    /// Plays like PlaySound and calls _onFinished once the clip length has passed.
    /// </summary>
    public void PlaySoundWithCallback(string _name, GameObject _target, Action _onFinished)
    {
        AudioLibrary.Sound sound = FindSound(_name);
        if (sound == null) return;

        PlaySound(_name, _target);
        StartCoroutine(InvokeAfter(sound.clip != null ? sound.clip.length : 0f, _onFinished));
    }

    public void StopSound(string _name, GameObject _target)
    {
        AudioSource source = FindSource(_name, _target);
        if (source != null)
        {
            source.Stop();
        }
    }

    /// <summary>
    /// Sets the pitch of every source playing that sound, on any object.
    /// </summary>
    public void SetPitch(string _name, float _pitch)
    {
        sources.RemoveAll(entry => entry.source == null);
        foreach (var entry in sources)
        {
            if (entry.name == _name)
            {
                entry.source.pitch = _pitch;
            }
        }
    }

    /// <summary>
    /// Gives the source of that sound on _target a random pitch between _min and _max.
    /// </summary>
    public void SetRandomPitch(string _name, GameObject _target, float _min, float _max)
    {
        AudioSource source = FindSource(_name, _target);
        if (source != null)
        {
            source.pitch = UnityEngine.Random.Range(_min, _max);
        }
    }

    private AudioLibrary.Sound FindSound(string _name)
    {
        AudioLibrary.Sound sound = soundLibrary != null ? soundLibrary.GetSound(_name) : null;
        if (sound == null)
        {
            Debug.LogWarning($"[AudioManager] No sound named \"{_name}\".");
        }
        return sound;
    }

    private AudioSource FindSource(string _name, GameObject _target)
    {
        // Sources of destroyed objects are dropped first.
        sources.RemoveAll(entry => entry.source == null);
        foreach (var entry in sources)
        {
            if (entry.name == _name && entry.source.gameObject == _target)
            {
                return entry.source;
            }
        }
        return null;
    }

    private AudioSource GetOrCreateSource(AudioLibrary.Sound _sound, GameObject _target)
    {
        AudioSource source = FindSource(_sound.name, _target);
        if (source == null)
        {
            source = _target.AddComponent<AudioSource>();
            ApplySound(source, _sound);
            sources.Add((_sound.name, source));
        }
        return source;
    }

    private static void ApplySound(AudioSource _source, AudioLibrary.Sound _sound)
    {
        _source.clip = _sound.clip;
        _source.volume = _sound.volume;
        _source.pitch = _sound.pitch;
        _source.loop = _sound.loop;
        _source.outputAudioMixerGroup = _sound.mixerGroup;
    }

    private IEnumerator InvokeAfter(float _delay, Action _callback)
    {
        yield return new WaitForSeconds(_delay);
        _callback?.Invoke();
    }

    #endregion

    #region Music

    /// <summary>
    /// Starts the track at once, replacing the current one.
    /// </summary>
    public void PlayMusic(string _name)
    {
        AudioLibrary.Sound music = FindMusic(_name);
        if (music == null) return;

        StopMusicFade();
        AudioSource source = GetMusicSource();
        ApplySound(source, music);
        source.Play();
    }

    /// <summary>
    /// Fades the current track out over the first half of _duration, then fades the new one in over
    /// the second half. With no music playing, the new track fades in straight away.
    /// </summary>
    public void SwitchMusic(string _name, float _duration)
    {
        AudioLibrary.Sound music = FindMusic(_name);
        if (music == null) return;

        StopMusicFade();
        musicFade = StartCoroutine(FadeToMusic(music, _duration));
    }

    public void StopMusic()
    {
        StopMusicFade();
        if (musicSource != null)
        {
            musicSource.Stop();
        }
    }

    /// <summary>
    /// Used by Player_Movement to muffle the mix while crouching. Players without snapshots
    /// assigned are left alone.
    /// </summary>
    public void TransitionToSnapshot(AudioMixerSnapshot _snapshot, float _timeToReach)
    {
        if (_snapshot == null) return;
        _snapshot.TransitionTo(_timeToReach);
    }

    private AudioLibrary.Sound FindMusic(string _name)
    {
        AudioLibrary.Sound music = musicLibrary != null ? musicLibrary.GetSound(_name) : null;
        if (music == null)
        {
            Debug.LogWarning($"[AudioManager] No music named \"{_name}\".");
        }
        return music;
    }

    private AudioSource GetMusicSource()
    {
        if (musicSource == null)
        {
            musicSource = GetComponent<AudioSource>();
        }
        if (musicSource == null)
        {
            musicSource = gameObject.AddComponent<AudioSource>();
        }
        return musicSource;
    }

    private void StopMusicFade()
    {
        if (musicFade != null)
        {
            StopCoroutine(musicFade);
            musicFade = null;
        }
    }

    /// <summary>
    /// Runs on unscaled time, so music keeps fading while the game is paused.
    /// </summary>
    private IEnumerator FadeToMusic(AudioLibrary.Sound _music, float _duration)
    {
        AudioSource source = GetMusicSource();
        float half = _duration / 2f;

        if (source.isPlaying)
        {
            float startVolume = source.volume;
            for (float elapsed = 0f; elapsed < half; elapsed += Time.unscaledDeltaTime)
            {
                source.volume = Mathf.Lerp(startVolume, 0f, elapsed / half);
                yield return null;
            }
        }

        ApplySound(source, _music);
        source.volume = 0f;
        source.Play();

        for (float elapsed = 0f; elapsed < half; elapsed += Time.unscaledDeltaTime)
        {
            source.volume = Mathf.Lerp(0f, _music.volume, elapsed / half);
            yield return null;
        }
        source.volume = _music.volume;
        musicFade = null;
    }

    #endregion
}
