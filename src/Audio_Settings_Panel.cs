/*
 * Binds five settings controls to Settings_Manager.instance. Start copies the stored master,
 * music, SFX and UI volumes and the mute flag into the sliders and toggle, then subscribes
 * handlers that pass each later change straight back to the manager. OnDestroy removes those same
 * handlers.
 */
using UnityEngine;

public class Audio_Settings_Panel : MonoBehaviour
{
    [SerializeField] private UnityEngine.UI.Slider masterVolumeSlider;

    [SerializeField] private UnityEngine.UI.Slider musicVolumeSlider;


    [SerializeField] private UnityEngine.UI.Slider sfxVolumeSlider;

    [SerializeField] private UnityEngine.UI.Slider uiVolumeSlider;

    [SerializeField] private UnityEngine.UI.Toggle muteToggle;

    private void Start()
    {
        masterVolumeSlider.value = Settings_Manager.instance.GetMasterVolume();

        sfxVolumeSlider.value = Settings_Manager.instance.GetSfxVolume();

        musicVolumeSlider.value = Settings_Manager.instance.GetMusicVolume();

        uiVolumeSlider.value = Settings_Manager.instance.GetUiVolume();

        muteToggle.isOn = Settings_Manager.instance.GetMute();


        // Listeners are added only after the initial values are set, so assigning those values
        // does not fire the handlers and write the same values back.
        masterVolumeSlider.onValueChanged.AddListener(OnMasterVolumeChanged);
        sfxVolumeSlider.onValueChanged.AddListener(OnSfxVolumeChanged);
        musicVolumeSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
        uiVolumeSlider.onValueChanged.AddListener(OnUiVolumeChanged);
        muteToggle.onValueChanged.AddListener(OnMuteChanged);
    }

    private void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            // Unlocking and showing the cursor lets the mouse reach the sliders while the panel
            // runs.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        { 
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    private void OnMasterVolumeChanged(float value)
    {
        Settings_Manager.instance.SetMasterVolume(value);
    }

    private void OnSfxVolumeChanged(float value)
    {
        Settings_Manager.instance.SetSfxVolume(value);
    }

    private void OnUiVolumeChanged(float value)
    {
        Settings_Manager.instance.SetUiVolume(value);
    }

    private void OnMusicVolumeChanged(float value)
    {
        Settings_Manager.instance.SetMusicVolume(value);
    }

    private void OnMuteChanged(bool value)
    {
        Settings_Manager.instance.SetMute(value);
    }

    private void OnDestroy()
    {
        // Removes exactly the handlers Start added; listeners assigned to these controls in the
        // Inspector are not touched by RemoveListener.
        masterVolumeSlider.onValueChanged.RemoveListener(OnMasterVolumeChanged);
        sfxVolumeSlider.onValueChanged.RemoveListener(OnSfxVolumeChanged);
        musicVolumeSlider.onValueChanged.RemoveListener(OnMusicVolumeChanged);
        uiVolumeSlider.onValueChanged.RemoveListener(OnUiVolumeChanged);
        muteToggle.onValueChanged.RemoveListener(OnMuteChanged);
    }
}
