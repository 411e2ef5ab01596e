/*
 * Shows the remaining tutorial enemy count every frame and opens its panel when the player enters
 * the trigger. Once the count has stayed at zero for over a second, it hides the panel and
 * destroys itself.
 */
using TMPro;
using UnityEngine;

public class Enemy_Counter : MonoBehaviour
{
    [SerializeField]
    private GameObject panel;
    [SerializeField]
    private TMP_Text txt;
    [SerializeField]
    private Enemy_Spawner enemies;

    private float counter = 4f;
    private float timer;
    private void Update() {
        txt.text = "Enemies : " + enemies.GetEnemyTutoAmount();
        // timer only grows while the count is zero and is never reset, so separate zero periods
        // add up.
        if (enemies.GetEnemyTutoAmount() == 0){
            timer += Time.deltaTime;
            if (timer>1){
                panel.SetActive(false);
                Destroy(gameObject);
            }
        }
    }
    private void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Player")) {
            panel.SetActive(true);
        }
    }
}
