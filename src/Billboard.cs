/*
 * Each frame after Update, turns this object's forward axis opposite the main camera's facing.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    private void LateUpdate()
    {
        if (Camera.main != null) transform.forward = -Camera.main.transform.forward;
    }
}
