/*
 * Shows the prediction and correction flags of the parent's Player_Prediction as two text lines,
 * each time that component calls the delegate assigned in Start.
 */
using UnityEngine;
using TMPro;
public class Debug_Menu_Network : MonoBehaviour
{

    [SerializeField] TMP_Text textDebug;

    private void Start()
    {
        transform.parent.GetComponent<Player_Prediction>().updateUIDelegate = UpdateDebugUI;
    }

    private void Update()
    {
        
    }


    private void UpdateDebugUI(bool prediction, bool correction)
    {
        textDebug.text = "Prediction : " + prediction.ToString() + "\nCorrection : " + correction.ToString();
    }
}
