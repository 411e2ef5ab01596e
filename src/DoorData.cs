using UnityEngine;

/// <summary>
/// Values run clockwise from Up, so Up is 0, Right 1, Down 2 and Left 3.
/// </summary>
public enum DoorDir
{
    //Door dir
    Up,
    Right,
    Down,
    Left
}

public enum Door_State
{
    None,
    Wall,
    Candidate,
    Door
}
/// <summary>
/// One door of a room: its main and sub direction and its state.
/// </summary>
[System.Serializable]
public struct doorsData
{
    public GridDirection mainDirection;
    public GridDirection subDirection;
    public Door_State state;
}
public struct DoorInfo
{
    public Vector2Int position;
    public Vector2Int direction;
    public GridDirection subDirection;
}
