using Online.Client;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// One-shot progress point: the first Player entry adds progress, reports the task and removes the
/// trigger.
/// </summary>
public class Tuto_Trigger_Progress : MonoBehaviour{

    [SerializeField] private int progress;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            Tuto_Manager.instance.AddProgress(progress);
            Tuto_Manager.instance.CompleteTask(true);
            Destroy(gameObject);
        }
    }
}
