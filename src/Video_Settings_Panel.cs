/*
 * Connects the display-mode dropdown, vsync toggle and frame-limit text field and slider to
 * Settings_Manager, so each change is applied and stored there. The text field and slider mirror
 * each other, and the cursor is freed while the panel is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Video_Settings_Panel : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown displayModeDropdown;
    [SerializeField] private Toggle vsyncToggle;
    [SerializeField] private TMP_InputField framerateInput;
    [SerializeField] private Slider framerateSlider;

    private void Start()
    {
        // The dropdown index is used directly as the fullscreen mode code (0–2), so the options
        // must be in the same order as the cases in SetFullscreenMode.
        displayModeDropdown.value = Settings_Manager.instance.GetFullscreenMode();
        vsyncToggle.isOn = Settings_Manager.instance.GetVSync();
        framerateInput.text = Settings_Manager.instance.GetFPSLimit().ToString();
        framerateSlider.value = Settings_Manager.instance.GetFPSLimit();

        // The listeners are added after the initial values are set, so loading the panel does not
        // write the settings back.
        displayModeDropdown.onValueChanged.AddListener(OnDisplayModeChanged);
        vsyncToggle.onValueChanged.AddListener(OnVsyncChanged);
        framerateInput.onValueChanged.AddListener(OnInputChanged);
        framerateSlider.onValueChanged.AddListener(OnSliderChanged);
    }

    private void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    private void OnDisplayModeChanged(int value)
    {
        Settings_Manager.instance.SetFullscreenMode(value);
    }

    private void OnVsyncChanged(bool value)
    {
        Settings_Manager.instance.SetVSync(value);
    }

    private void OnSliderChanged(float value)
    {
        // The slider value is rounded to whole frames, so 59.6 becomes 60.
        int fps = Mathf.RoundToInt(value);
        Settings_Manager.instance.SetFPSLimit(fps);
        Application.targetFrameRate = fps;
        // Updates the text without notification, so OnInputChanged does not run for the same
        // change.
        framerateInput.SetTextWithoutNotify(fps.ToString());
    }

    private void OnInputChanged(string text)
    {
        // Non-numeric or empty text is ignored; a number is clamped to 30–240, so "500" stores
        // 240.
        if (int.TryParse(text, out int value))
        {
            value = Mathf.Clamp(value, 30, 240);

            Settings_Manager.instance.SetFPSLimit(value);
            framerateSlider.SetValueWithoutNotify(value);
        }
    }

    private void OnDestroy()
    {
        displayModeDropdown.onValueChanged.RemoveListener(OnDisplayModeChanged);
        vsyncToggle.onValueChanged.RemoveListener(OnVsyncChanged);
        framerateInput.onValueChanged.RemoveListener(OnInputChanged);
        framerateSlider.onValueChanged.RemoveListener(OnSliderChanged);
    }
}
