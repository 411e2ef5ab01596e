/*
 * Plays the Door sound through AudioManager whenever this object starts a collision.
 */
using UnityEngine;

public class DoorCollisionAudio : MonoBehaviour
{
    void OnCollisionEnter(Collision collision)
    {
        if (AudioManager.instance != null)
        {
            AudioManager.instance.PlaySound("Door", gameObject, true);
        }
    }
}
