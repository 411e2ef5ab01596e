/*
 * Passes trigger enter and stay contacts to the MineProjectile found at Start on this object or a
 * parent. If none is found, contacts are ignored.
 */
using UnityEngine;


public class MineTrigger : MonoBehaviour
{
    private MineProjectile mainMine;

    private void Start()
    {
        mainMine = GetComponentInParent<MineProjectile>();
    }

    private void OnTriggerStay(Collider other)
    {
        if (mainMine != null)
            mainMine.OnSensorTriggered(other);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (mainMine != null)
            mainMine.OnSensorTriggered(other);
    }
}
