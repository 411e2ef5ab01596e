/*
 * Holds the default size for each room type in a static dictionary, filled once by the static
 * constructor. Each entry starts with an empty list of member cells.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Although RoomBases is a struct, memberCells is a reference, so copies of one entry share the
/// same list.
/// </summary>
public struct RoomBases
{
    public Vector2Int roomSizes;
    public List<Dungeon_Cell> memberCells;
    
    public RoomBases(Vector2Int _roomSizes)
    {
        roomSizes = _roomSizes;
        memberCells = new List<Dungeon_Cell>();
    }
}

public class Room_Settings 
{

    static Room_Settings()
    {
        var temp = new Dictionary<RoomType, RoomBases>();
        
        // Base room size based on their room type 
        temp.Add(RoomType.SPAWN, new RoomBases(new Vector2Int(15, 15)));    // Spawn Room
        // Sizes are x by y cells; loot and hallway rooms share 30 × 30, and an EXP room is twice
        // as long along y.
        temp.Add(RoomType.LOOT, new RoomBases(new Vector2Int(30, 30)));     // Loot Room
        temp.Add(RoomType.HALLWAY, new RoomBases(new Vector2Int(30, 30)));  // Hallway Room
        temp.Add(RoomType.EXP, new RoomBases(new Vector2Int(30, 60)));      // EXP Room
        
        roomSettings = temp;
    }

    public static Dictionary<RoomType, RoomBases> roomSettings;
}
