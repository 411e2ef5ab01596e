/*
 * When the player enters this trigger, the assigned TextMeshPro label is set to this object's
 * text; leaving does not clear it.
 */
using TMPro;
using UnityEngine;

public class Text_Container : MonoBehaviour
{
    [SerializeField]
    [TextArea(10, 20)] private string text;
    [SerializeField]
    private TextMeshProUGUI textMesh;

    private void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Player")){
            textMesh.text = text;
        }
    }
}
