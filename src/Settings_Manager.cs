/*
 * Holds the game's audio, video and mouse settings in a single instance that lasts across scene
 * loads. Awake keeps the first instance, reads every value from PlayerPrefs with defaults for
 * missing keys, and applies them to the AudioMixer, screen, quality settings and frame rate. Each
 * setter clamps its audio or sensitivity value, applies it and writes its key. Only
 * ResetToDefaults and Save flush PlayerPrefs to disk. The settings panels read and write through
 * the static instance.
 */
using UnityEngine;
using UnityEngine.Audio;

public class Settings_Manager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the first instance; any later instance destroys its own GameObject.
    /// </summary>
    public static Settings_Manager instance;

    [SerializeField] private AudioMixer mainMixer;

    /// <summary>
    /// Defaults are used when a PlayerPrefs key is missing and by ResetToDefaults.
    /// </summary>
    const float DEFAULTMasterVolume = 0.8f;
    const float DEFAULTMusicVolume = 0.4f;
    const float DEFAULTSfxVolume = 0.7f;
    const float DEFAULTUiVolume = 0.7f;
    const bool DEFAULTMute = false;
    const float DEFAULTSensitivity = 0.5f;
    const int DEFAULTFullscreenMode = 0;
    const bool DEFAULTVsync = false;
    const int DEFAULTFpsLimit = 144;

    // ─── Stato privato ───────────────────────────────────────────────────────

    private float masterVolume;
    private float sfxVolume;
    private float musicVolume;
    private float uiVolume;
    private bool mute;
    private float sensitivity;
    private int fullscreenMode;
    private bool vsync;
    private int fpsLimit;

    // ─── Evento pubblico ─────────────────────────────────────────────────────

    public System.Action<float> OnSensiChanged;

    // ─── Inizializzazione ────────────────────────────────────────────────────

    private void Awake()
    {
        // The check against this keeps the instance already registered and destroys only
        // newcomers, for example when a scene holding another copy is loaded again.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        LoadAll();
    }

    // ─── Getter / Setter API ─────────────────────────────────────────────────

    // Volume Master (0.0 – 1.0, lineare)
    public float GetMasterVolume() { return masterVolume; }
    public void SetMasterVolume(float value)
    {
        // Clamp01 keeps the value in 0–1; for example, 1.3 is stored as 1 and written to the mixer
        // as 0 dB.
        masterVolume = Mathf.Clamp01(value);
        // While muted the master channel stays silent; the new level applies when mute is lifted.
        mainMixer.SetFloat("MasterVolume", mute ? -80f : ToDb(masterVolume));
        PlayerPrefs.SetFloat("MasterVolume", masterVolume);
    }

    // Volume Sfx (0.0 – 1.0, lineare)
    public float GetSfxVolume() { return sfxVolume; }
    public void SetSfxVolume(float value)
    {
        sfxVolume = Mathf.Clamp01(value);
        // Unlike the master channel, this ignores mute.
        mainMixer.SetFloat("SfxVolume", ToDb(sfxVolume));
        PlayerPrefs.SetFloat("SfxVolume", sfxVolume);
    }

    // Volume Music (0.0 – 1.0, lineare)
    public float GetMusicVolume() { return musicVolume; }
    public void SetMusicVolume(float value)
    {
        musicVolume = Mathf.Clamp01(value);
        mainMixer.SetFloat("MusicVolume", ToDb(musicVolume));
        PlayerPrefs.SetFloat("MusicVolume", musicVolume);
    }

    // Volume Ui (0.0 – 1.0, lineare)
    public float GetUiVolume() { return uiVolume; }
    public void SetUiVolume(float value)
    {
        uiVolume = Mathf.Clamp01(value);
        mainMixer.SetFloat("UiVolume", ToDb(uiVolume));
        PlayerPrefs.SetFloat("UiVolume", uiVolume);
    }

    // Mute
    public bool GetMute() { return mute; }
    public void SetMute(bool value)
    {
        mute = value;
        // Mute agisce solo sul canale Master: Sfx, Music e Ui restano intatti.
        // Al ripristino (mute = false) si torna al volume Master precedente.
        mainMixer.SetFloat("MasterVolume", mute ? -80f : ToDb(masterVolume));
        // PlayerPrefs has no bool type, so mute is stored as 1 or 0.
        PlayerPrefs.SetInt("sound_mute", value ? 1 : 0);
    }

    // Sensibilità mouse (0.0 – 1.0)
    public float GetSensitivity() { return sensitivity; }
    public void SetSensitivity(float value)
    {
        // The stored value is always in 0–1, whatever the caller passes.
        sensitivity = Mathf.Clamp(value, 0f, 1f);
        PlayerPrefs.SetFloat("mouse_sensitivity", sensitivity);
        OnSensiChanged?.Invoke(sensitivity);
    }

    // Modalità fullscreen: 0 = FullScreenWindow, 1 = ExclusiveFullScreen, 2 = Windowed
    public int GetFullscreenMode() { return fullscreenMode; }
    /// <summary>
    /// A value outside 0–2 is stored and saved but leaves the screen mode as it is.
    /// </summary>
    public void SetFullscreenMode(int value)
    {
        fullscreenMode = value;
        switch (value)
        {
            case 0: Screen.fullScreenMode = FullScreenMode.FullScreenWindow; break;
            case 1: Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen; break;
            case 2: Screen.fullScreenMode = FullScreenMode.Windowed; break;
        }
        PlayerPrefs.SetInt("video_fullscreen", fullscreenMode);
    }

    // VSync
    public bool GetVSync() { return vsync; }
    public void SetVSync(bool value)
    {
        vsync = value;
        // A vSyncCount of 1 syncs to every vertical blank; while it is set, the engine ignores
        // targetFrameRate.
        QualitySettings.vSyncCount = value ? 1 : 0;
        PlayerPrefs.SetInt("video_vsync", value ? 1 : 0);
    }

    // Limite FPS
    public int GetFPSLimit() { return fpsLimit; }
    public void SetFPSLimit(int value)
    {
        fpsLimit = value;
        // No range check happens here; the callers clamp the value before passing it.
        Application.targetFrameRate = value;
        PlayerPrefs.SetInt("video_limit", fpsLimit);
    }

    // ─── Helpers privati ─────────────────────────────────────────────────────

    private float ToDb(float linear)
    {
        if (linear <= 0.0001f) return -80f;
        return Mathf.Log10(linear) * 20f;
    }

    private void LoadAll()
    {
        // I float audio vengono letti direttamente dal prefs e passati ai
        // setter audio, che li clampano e applicano il valore all'AudioMixer.
        masterVolume = PlayerPrefs.GetFloat("MasterVolume", DEFAULTMasterVolume);
        sfxVolume = PlayerPrefs.GetFloat("SfxVolume", DEFAULTSfxVolume);
        musicVolume = PlayerPrefs.GetFloat("MusicVolume", DEFAULTMusicVolume);
        uiVolume = PlayerPrefs.GetFloat("UiVolume", DEFAULTUiVolume);

        // Mute is loaded before ApplyAll runs, so SetMasterVolume already sees the stored mute
        // state.
        mute = PlayerPrefs.GetInt("sound_mute", (DEFAULTMute == true ? 1 : 0)) == 1;
        sensitivity = PlayerPrefs.GetFloat("mouse_sensitivity", DEFAULTSensitivity);

        fullscreenMode = PlayerPrefs.GetInt("video_fullscreen", DEFAULTFullscreenMode);
        vsync = PlayerPrefs.GetInt("video_vsync", (DEFAULTVsync == true ? 1 : 0)) == 1;
        fpsLimit = PlayerPrefs.GetInt("video_limit", DEFAULTFpsLimit);

        // ApplyAll passes the loaded values through the audio setters, which clamp them and write
        // them back to PlayerPrefs.
        ApplyAll();
    }

    /// <summary>
    /// The audio uses the setters, but the video values are applied directly, so their keys are not
    /// written again. Sensitivity is not applied here and OnSensiChanged is not raised.
    /// </summary>
    private void ApplyAll()
    {
        // Audio (mixer)
        SetMasterVolume(masterVolume);
        SetMusicVolume(musicVolume);
        SetSfxVolume(sfxVolume);
        SetUiVolume(uiVolume);
        SetMute(mute);

        // Video (hardware/engine)
        QualitySettings.vSyncCount = vsync ? 1 : 0;
        Application.targetFrameRate = fpsLimit;
        switch (fullscreenMode)
        {
            case 0: Screen.fullScreenMode = FullScreenMode.FullScreenWindow; break;
            case 1: Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen; break;
            case 2: Screen.fullScreenMode = FullScreenMode.Windowed; break;
        }
    }

    // ─── Utility ─────────────────────────────────────────────────────────────

    /// <summary>Ripristina tutti i valori ai default e salva i PlayerPrefs su disco.</summary>
    public void ResetToDefaults()
    {
        // The fields are overwritten first, so the setters and ApplyAll below read the defaults.
        masterVolume = DEFAULTMasterVolume;
        sfxVolume = DEFAULTSfxVolume;
        musicVolume = DEFAULTMusicVolume;
        uiVolume = DEFAULTUiVolume;
        mute = DEFAULTMute;
        sensitivity = DEFAULTSensitivity;
        fullscreenMode = DEFAULTFullscreenMode;
        vsync = DEFAULTVsync;
        fpsLimit = DEFAULTFpsLimit;

        // The defaults are applied and stored: the setters write their keys, ApplyAll the volumes and mute.
        SetSensitivity(sensitivity); SetFullscreenMode(fullscreenMode); SetVSync(vsync); SetFPSLimit(fpsLimit);
        ApplyAll();
        PlayerPrefs.Save();
    }

    /// <summary>Forza il salvataggio immediato su disco (runtime & build).</summary>
    public void Save() => PlayerPrefs.Save();
}
