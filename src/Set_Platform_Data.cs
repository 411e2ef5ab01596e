/*
 * Inspector data for a platform piece, holding just its name and footprint size, with getters and
 * setters.
 */
using UnityEngine;

public class Set_Platform_Data : MonoBehaviour
{
    [SerializeField]private string objName;
    [SerializeField] private Vector2Int objSize;
    public Vector2Int GetSize() { return this.objSize; }
    public void SetSize(Vector2Int _size) { this.objSize = _size; }

    public string GetName() { return this.objName; }
    public void SetName(string _name) { this.objName = _name; }
}
