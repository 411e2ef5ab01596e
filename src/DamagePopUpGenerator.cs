/*
 * Spawns a damage pop-up as a child of this object, starts its animation, then sets its text and
 * face color.
 */
using TMPro;
using UnityEngine;

public class DamagePopUpGenerator : MonoBehaviour
{
    [SerializeField] GameObject textPrefab;

    public void CreatePopUp(string _text, Color _color)
    {
        if (textPrefab != null)
        {
            GameObject newText = Instantiate(textPrefab, transform);
            // X is randomised between -0.3 and 0.3, so successive pop-ups spread sideways.
            newText.transform.localPosition = new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0.25f, .25f), 0f);
            TextMeshProUGUI compText = newText.GetComponentInChildren<TextMeshProUGUI>();

            // The prefab root needs DamagePopUpAnimation and a TextMeshProUGUI below it.
            newText.GetComponent<DamagePopUpAnimation>().Init(compText);

            compText.text = _text;
            compText.faceColor = _color;
        }
        else
        {
            Debug.Log("Couldn't find the text prefab ('DamagePopGenerator.cs' script -> 'CreatePopUp()' function)");
        }
    }
}
