/*
 * Both completion paths report to Tuto_Manager.instance and share one timer, but only the action
 * path adds progress. The two paths never both run, because taskComplete is only set when
 * requiredAction exists.
 */
using Online.Client;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Tutorial zone that shows its panel while the player is inside. With requiredAction set,
/// performing that action inside the zone completes the task, then after 1 s adds progress and
/// destroys the zone. Without it, 5 s inside with the panel visible completes it instead.
/// </summary>
public class Tuto_Trigger_Message : MonoBehaviour
{
    [SerializeField] private GameObject panel;
    [SerializeField] private GameObject[] playerUi;
    [SerializeField] private InputActionReference requiredAction;
    [SerializeField] private int progress;
    [SerializeField] private bool isPlayerUi;

    private bool taskComplete;
    private bool playerInZone;
    private float timer;

    private void OnEnable()
    {
        if (requiredAction != null)
        {
            // Subscribed in OnEnable and removed in OnDisable, so a disabled or destroyed zone no
            // longer hears the action.
            requiredAction.action.performed += OnActionPerformed;
        }
    }

    private void OnDisable()
    {
        if (requiredAction != null)
        {
            requiredAction.action.performed -= OnActionPerformed;
        }
    }

    private void OnActionPerformed(InputAction.CallbackContext ctx)
    {
        if (requiredAction != null && !taskComplete)
        {
            // Performing the action outside the zone is ignored; inside, the task is reported at
            // once with true and the delayed cleanup starts in Update.
            if (playerInZone)
            {
                taskComplete = true;
                Tuto_Manager.instance.CompleteTask(true);
            }
        }
    }

    private void Update()
    {
        // These UI objects are switched on every frame the player is inside and are never switched
        // off here.
        if (isPlayerUi && playerInZone)
        {
            for (int i = 0; i < playerUi.Length; i++)
            {
                playerUi[i].SetActive(true);
            }
        }

        if(requiredAction == null)
        {
            if (playerInZone&& panel.activeInHierarchy)
            {
                // The timer is not reset on exit, so time spent inside across separate visits adds
                // up toward the 5 s.
                timer += Time.deltaTime;
                if (timer > 5f)
                {
                    timer = 0f;
                    Tuto_Manager.instance.CompleteTask(false);
                    panel.SetActive(false);
                    taskComplete = false;
                    Destroy(gameObject);
                }
            }
        }

        if (taskComplete)
        {
            // Once the task is done, this keeps counting even if the player leaves the zone.
            timer += Time.deltaTime;
            if (timer> 1f)
            {
                timer = 0f;
                Tuto_Manager.instance.AddProgress(progress);
                Tuto_Manager.instance.CompleteTask(false);
                panel.SetActive(false);
                taskComplete = false;
                Destroy(gameObject);
            }
        }


    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            playerInZone = true;
            panel.SetActive(true);
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            playerInZone = false;
            panel.SetActive(false);
        }
    }

}
