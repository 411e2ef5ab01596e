/*
 * Per-cell room data: its type, named platform, props and stuff, wall contact, rotation and roof.
 */
using UnityEngine;

public struct RoomCell
{
    public CellType cellType;
    public string platformsName;
    public string propsName;
    public string stuffName;
    public bool againstWall;
    public int rotation;
    public int roof;
}
