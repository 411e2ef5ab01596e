using UnityEngine;

/// <summary>
/// Settings only: target Room_Data, zone parent and cellSize.
/// </summary>
public class Spawn_Zone_Exporter : MonoBehaviour
{
    public Room_Data roomData;
    public Transform zonesParent;
    public float cellSize = 1f;
}
