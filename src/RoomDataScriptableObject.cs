/*
 * Room layout asset for a grid room. It stores the room's size and roof count, with wall,
 * occupied-cell and door rectangles given by bottom-left and top-right cells. It also holds spawn
 * zones and named platform, stuff and prop entries. GetZones filters the spawn zones by their
 * SpawnType.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewRoomData", menuName = "Dungeon/RoomData")]
public class Room_Data : ScriptableObject
{
    public string roomName;
    public Vector2Int roomSize;
    public int roofCount;

    public List<WallData> wallPositions = new List<WallData>();
    /// <summary>
    /// Occupied cells reuse the WallData rectangle type.
    /// </summary>
    public List<WallData> occupiedCellPositions = new List<WallData>();
    public List<DoorData> doorPositions = new List<DoorData>();


    public List<SpawnZone> spawnZones = new List<SpawnZone>();

    public List<PlatformData> platformsData = new List<PlatformData>();
    public List<PlatformData> stuffData = new List<PlatformData>();
    public List<ObjectData> propsData = new List<ObjectData>();

    public List<SpawnZone> GetZones(SpawnType type)
    {
        // FindAll returns a new list, which is empty when no zone has the given type.
        return spawnZones.FindAll(z => z.type == type);
    }
}

/// <summary>
/// A grid rectangle on a given roof that spawns objects of one type, with the count bounded by
/// minObjects and maxObjects.
/// </summary>
[System.Serializable]
public class SpawnZone
{
    public Vector2Int bottomLeft;
    public Vector2Int topRight;
    public int roof;
    public SpawnType type;
    public int minObjects;
    public int maxObjects;
}

[System.Serializable]
public class WallData
{
    public Vector2Int bottomLeft;
    public Vector2Int topRight;
}

[System.Serializable]
public class DoorData
{
    public Vector2Int bottomLeft;
    public Vector2Int topRight;
    public GridDirection direction;
    public GridDirection subDirection;
    /// <summary>
    /// Besides its rectangle, a door carries a main direction, a subdirection and a Door_State.
    /// </summary>
    public Door_State state;
}

[System.Serializable]
public class PlatformData
{
    public string name;
    public Vector2Int size;
}

[System.Serializable]
public class ObjectData
{
    public string name;
    public Vector2Int size;
    public float weight;
    /// <summary>
    /// Props have a weight and a flag for placement against a wall.
    /// </summary>
    public bool againstWall;
}
