/*
 * On start, gives this mesh's material render queue 3002, after the standard transparent queue.
 */
using UnityEngine;

public class MaskObject : MonoBehaviour
{
    private void Start()
    {
        GetComponent<MeshRenderer>().material.renderQueue = 3002;
    }
}
