/*
 * Holds a room asset, the parent of door objects and a cell size, 1 by default.
 */
using UnityEngine;

public class Door_Exporter : MonoBehaviour
{
    public Room_Data roomData;
    public Transform doorsParent;
    public float cellSize = 1f;
}
