/*
 * Inspector tag for a door slot holding a main direction, sub-direction, offset index and
 * Door_State, read and written through plain accessors. offsetIndex has only a getter. roomOffset
 * is a public field that this class's methods never touch.
 */
using UnityEngine;

public class Set_Direction : MonoBehaviour
{
    [SerializeField] private GridDirection direction;
    [SerializeField] private GridDirection subDirection;
    [SerializeField] private int offsetIndex;
    [SerializeField] private Door_State state;

    public Vector2Int roomOffset; // Store the final position

    public GridDirection GetDirection() { return this.direction; }
    public void SetDirType(GridDirection _direction) { this.direction = _direction; }

    public GridDirection GetSubDirection() { return this.subDirection; }
    public void SetSubDirType(GridDirection _subDirection) { this.subDirection = _subDirection; }

    public int GetOffsetIndex() { return this.offsetIndex; }
    public Door_State GetDoorState() { return this.state; }
    public void SetDoorState(Door_State _state) { this.state = _state; }


}
