using UnityEngine;

/// <summary>
/// Settings only: target Room_Data, wall parent and cellSize.
/// </summary>
public class Wall_Exporter : MonoBehaviour
{
    public Room_Data roomData;
    public Transform wallsParent;
    public float cellSize = 1f;
}
