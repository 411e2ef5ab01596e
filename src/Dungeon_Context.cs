/*
 * Shared dungeon state asset: a cell-to-room dictionary, room objects, the current map and its
 * bounding box. Unity does not serialize Dictionary fields, so roomDoors lives only in memory.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Dungeon/Dungeon Context")]
public class Dungeon_Context : ScriptableObject
{
    // for baked map
    public Dictionary<Dungeon_Cell, Dungeon_Room> roomDoors = new Dictionary<Dungeon_Cell, Dungeon_Room>();
    public List<GameObject> roomsGo = new List<GameObject>();

    public Dungeon_Map currentMap;
    public Dungeon_Bounding_Box boundingBox;

    public void OnEnable()
    {
        // Only currentMap is reset when the asset is enabled. The other fields keep their
        // contents.
        currentMap = null;
    }
}
