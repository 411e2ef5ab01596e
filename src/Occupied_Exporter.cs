/*
 * Holds a room asset, the parent of wall transforms and a cell size.
 */
using UnityEngine;

public class Occupied_Exporter : MonoBehaviour
{
    public Room_Data roomData;
    public Transform wallsParent;
    public float cellSize = 1f;
}
