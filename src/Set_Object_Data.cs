/*
 * Inspector data for a placeable object: its name, footprint size, weight and whether it belongs
 * against a wall, exposed through plain getters and setters.
 */
using UnityEngine;

public class Set_Object_Data : MonoBehaviour
{
    [SerializeField] private string objName;
    [SerializeField] private Vector2Int objSize;
    /// <summary>
    /// Range limits the weight only in the Inspector; SetWeight stores any value.
    /// </summary>
    [Range(0.1f, 10f)][SerializeField] private float weight = 1f;
    [SerializeField] private bool againstWall;

    public Vector2Int GetSize() { return this.objSize; }
    public void SetSize( Vector2Int _size) { this.objSize = _size; }

    public string GetName() { return this.objName; }
    public void SetName(string _name) { this.objName = _name; }

    public float GetWeight() { return this.weight; }
    public void SetWeight(float _weight) { this.weight = _weight; }

    public bool GetAgainstWall() { return this.againstWall; }
    public void SetBool(bool _againstWall) {  this.againstWall = _againstWall; }
}
