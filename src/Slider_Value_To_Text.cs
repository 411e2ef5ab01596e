/*
 * Writes a slider value with two decimals, e.g. 0.5 becomes "0.50".
 */
using UnityEngine;
using TMPro;
public class Slider_Value_To_Text : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textMeshPro;
    

    public void SetTextValue(float _value)
    {
        textMeshPro.text = _value.ToString("F2");
    }
}
