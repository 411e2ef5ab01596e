using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Keybind_Range_Trigger : MonoBehaviour
{
    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private GameObject panelBis;
    [SerializeField]
    private TMP_Text txt;
    [SerializeField]
    private Image respawnImg;
    [SerializeField]
    private bool isRange;
    [SerializeField]
    private Zone_Manager zm;

    private bool playerInZone;
    private float timer = 3;
    /// <summary>
    /// A transitionTimer of -2 means the transition has not started. -1 means it is running.
    /// </summary>
    private float transitionTimer = -2f;

    private void Update()
    {
        if (isRange)
        {
            if (playerInZone)
            {

                // After entry the countdown runs from 3. At 1 the transition starts and moves
                // transitionTimer from -1 to 1 over 2 s. The scene loads only once the countdown is
                // below 0 and the transition has finished.
                timer -= Time.deltaTime;
                // The display rounds, so 2.6 shows as 3.
                txt.text = "Go to the shooting range in : " + (Mathf.RoundToInt(timer).ToString("0"));
                if (timer <= 1 && transitionTimer < -1)
                {
                    transitionTimer = -1f;
                }

                if (transitionTimer >= -1f && transitionTimer < 1f)
                {
                    panelBis.SetActive(true);
                    transitionTimer += Time.deltaTime;
                    respawnImg.material.SetFloat("_TimerTransition", transitionTimer);
                }
                if (timer < 0 && transitionTimer >= 1)
                {
                    // The zone is reset before loading the range scene.
                    zm.ResetZone();
                    SceneManager.LoadScene("ShootingRange");

                    timer = 3;
                }

            }
        }
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            panel.SetActive(true);
            playerInZone = true;

        }
    }
}
