/*
 * Holds a room asset, the parent of platform transforms and a cell size.
 */
using UnityEngine;

public class Platform_Exporter : MonoBehaviour
{
    public Room_Data roomData;
    public Transform objParent;
    public float cellSize = 1f;
}
