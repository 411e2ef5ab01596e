/*
 * When the Player enters, starts zoneManager's zone with fixed arguments and moves the player's
 * respawn point; the trigger removes itself once the player leaves.
 */
using UnityEngine;

public class Zone_Trigger : MonoBehaviour
{
     [SerializeField] private Zone_Manager zoneManager;
    [SerializeField] private Player_Health player;
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            zoneManager.InitZone(new Vector3(7.5f, 0.5f, 100), 18, 0, 15);
            player.respawnPos = new Vector3(7.5f, 0.5f, 190.5f);
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            Destroy(gameObject);
        }
    }
}
