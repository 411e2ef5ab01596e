/*
 * Binds a text field and a slider to the mouse sensitivity held by Settings_Manager, so editing
 * either one stores the value and updates the other. While the panel is shown it frees the cursor.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Globalization;

public class Mouse_Settings_Panel : MonoBehaviour
{
    [SerializeField] private TMP_InputField sensitivityInput;
    [SerializeField] private Slider sensitivitySlider;

    private void Start()
    {
        // The controls are filled before the listeners are added, so setting them here does not
        // trigger the change handlers.
        sensitivityInput.text = Settings_Manager.instance.GetSensitivity().ToString("F2");
        sensitivitySlider.value = Settings_Manager.instance.GetSensitivity();

        sensitivityInput.onValueChanged.AddListener(OnInputChanged);
        sensitivitySlider.onValueChanged.AddListener(OnSliderChanged);
    }
    private void Update()
    {
        // Unlocks the cursor and makes it visible so the panel's controls can be used.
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

    private void OnSliderChanged(float value)
    {
        Settings_Manager.instance.SetSensitivity(value);
        // The text is updated without notification, so OnInputChanged does not run and write the
        // value back.
        sensitivityInput.SetTextWithoutNotify(value.ToString("F2"));
    }

    private void OnInputChanged(string text)
    {
        // The comma is turned into a dot and the text is parsed with the invariant culture, so
        // "0,75" and "0.75" both give 0.75; text that does not parse, such as an empty field,
        // changes nothing.
        if (float.TryParse(text.Replace(',', '.'),
                           NumberStyles.Float,
                           CultureInfo.InvariantCulture,
                           out float value))
        {
            // The value is clamped to the slider's own range before it is stored, so the text
            // field cannot push the slider outside its limits.
            value = Mathf.Clamp(value, sensitivitySlider.minValue, sensitivitySlider.maxValue);
            Settings_Manager.instance.SetSensitivity(value);
            sensitivitySlider.SetValueWithoutNotify(value);
        }
    }

    /// <summary>
    /// Removes the handlers that Start added to the controls.
    /// </summary>
    private void OnDestroy()
    {
        sensitivitySlider.onValueChanged.RemoveListener(OnSliderChanged);
        sensitivityInput.onValueChanged.RemoveListener(OnInputChanged);
    }
}
