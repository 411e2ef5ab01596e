/*
 * Builds room GameObjects from the current dungeon map. For each origin cell it picks a prefab by
 * room type, places it at the centre of that room's cells, and hands the prefab's child transforms
 * to the cell. It also collects the room's enemy spawners. Medium and large prefabs come from bags
 * shuffled with the generation seed, so the rooms chosen can be reproduced. GenerateDungeonLayout
 * sets the map and parent that GetRoomWorldPosition reads, so it must run first. ClearRooms
 * removes the rooms again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class Room_Instanciate : MonoBehaviour
{
    [Header("prefabs")]
    [SerializeField] private GameObject SmallRoomPrefab;
    [SerializeField] private List<GameObject> MediumRoomPrefabs;
    /// <summary>
    /// Medium prefabs not yet drawn. One is removed per room, and the bag is refilled from
    /// MediumRoomPrefabs when empty.
    /// </summary>
    private List<GameObject> mediumRoomBag;
    [SerializeField] private List<GameObject> LargeRoomPrefabs;
    private List<GameObject> largeRoomBag;
    
    [Header("settings")]
    [SerializeField] private float cellUnitSize = 15f;
    private Transform spawnParent = null;
    private Dungeon_Context context = null;
    private Dungeon_Map map = null;
    private List<Enemy_Spawner> allSpawners = null;
    
    private void Awake() 
    {
        allSpawners = new List<Enemy_Spawner>();
    }

    private void ShuffleList(List<GameObject> list)
    {
        // Unity's global generator is reseeded before every shuffle, so the same seed and list
        // give the same order. This also resets the random state for later callers.
        UnityEngine.Random.InitState(Dungeon_Bootstrap.GetInstance().GetRuntimeGenerationSettings().seed);
        
        // Fisher-Yates algorithm
        for (int size = list.Count - 1; size > 0; size--)
        {
            // The range includes size, so an element may stay in place, which keeps every
            // permutation equally likely.
            int tempPosition = UnityEngine.Random.Range(0, size + 1);
            var tempValue = list[size];
            
            list[size] = list[tempPosition];
            list[tempPosition] = tempValue;
        }
    }

    public void ClearRooms()
    {
        // The spawners go with their rooms.
        allSpawners.Clear();
        if (spawnParent == null) return;
        // Goes backwards because DestroyImmediate removes each child at once, which shifts the
        // indices after it.
        for (int i = spawnParent.childCount - 1; i >= 0; i--)
            DestroyImmediate(spawnParent.GetChild(i).gameObject);
    }

    private GameObject GetPrefabForRoomType(RoomType type)
    {
        switch (type)
        {
            case RoomType.SPAWN:
                return SmallRoomPrefab;
            
            case RoomType.LOOT:
            case RoomType.HALLWAY:
                // Every medium prefab is used once before any repeats. For example, with three
                // prefabs, rooms four to six draw from the refilled, reshuffled bag.
                if(mediumRoomBag.Count == 0)
                {
                    mediumRoomBag = new(MediumRoomPrefabs);
                    ShuffleList(mediumRoomBag);
                }
                var mediumRoom = mediumRoomBag[0];
                mediumRoomBag.RemoveAt(0);
                return mediumRoom;

            case RoomType.EXP:
                if(largeRoomBag.Count == 0)
                {
                    largeRoomBag = new(LargeRoomPrefabs);
                    ShuffleList(largeRoomBag);
                }
                var largeRoom = largeRoomBag[0];
                largeRoomBag.RemoveAt(0);

                return largeRoom;

            default:
                Debug.LogError($"No prefab found for room type {type}");
                return null;
        }
    }

    private List<Vector2Int> GetRoomCells(Dungeon_Cell origin)
    {
        // A room's cells are its origin plus every cell owned by that origin.
        return map.mapData.Where(c => c.owner == origin || c == origin)
                          .Select(c => c.GetPosition()).ToList();
    }

    /// <summary>
    /// Uses the mean of the cell coordinates times cellUnitSize, maps grid y to world z and keeps
    /// the parent's height. For example, cells (2,3) and (3,3) with size 15 give x 37.5 and z 45.
    /// </summary>
    public Vector3 GetRoomWorldPosition(Dungeon_Cell origin)
    {
        var mapCells = GetRoomCells(origin);
        
        float x = 0;
        float z = 0;
        foreach(var cell in mapCells)
        {
            x += cell.x;
            z += cell.y;
        }
        float meanX = x/mapCells.Count;
        float meanZ = z/mapCells.Count;

        return new Vector3(meanX * cellUnitSize, spawnParent.position.y , meanZ * cellUnitSize);
    }

    /// <summary>
    /// Children are read by index, so every room prefab must keep inside, door, enemy spawners and
    /// grass as children 1, 2, 3 and 4.
    /// </summary>
    private GameObject CreateRoomInstance(Dungeon_Cell cell)
    {
        GameObject prefabToUse = GetPrefabForRoomType(cell.GetRoomType());
        Quaternion rot = Grid_Direction.ToQuaternion(cell.direction);
        Vector3 spawnPos = GetRoomWorldPosition(cell);

        GameObject newGo = Instantiate(prefabToUse, spawnPos, rot, spawnParent);
        
        cell.SetInsideStart(newGo.transform.GetChild(1));
        cell.SetDoorStart(newGo.transform.GetChild(2));
        cell.SetGrassStart(newGo.transform.GetChild(4));

        Transform enemySpawners = newGo.transform.GetChild(3);
        cell.SetEnemyStart(enemySpawners);
        // Spawners are gathered from all descendants of child 3, while the log counts only its
        // direct children.
        allSpawners.AddRange(enemySpawners.GetComponentsInChildren<Enemy_Spawner>());
        Online.Shared.Utils.Logs.WriteLog(Online.Shared.Utils.Logs.IMPORTANCE_LEVEL.MEDIUM, "ROOM", "Adding {0} EnemySpawners to the list.", enemySpawners.childCount);
        
        cell.SetStart(newGo.transform);
        cell.SetPrefabName(prefabToUse.name);

        newGo.name = $"{cell.GetRoomType()}_{cell.GetPosition()}";

        return newGo;
    }

    public void GenerateDungeonLayout(bool tuto = false)
    {
        // Bags are rebuilt at the start of each generation, so a new layout does not continue the
        // previous layout's draw.
        mediumRoomBag = new(MediumRoomPrefabs);
        ShuffleList(mediumRoomBag);
        largeRoomBag = new(LargeRoomPrefabs);
        ShuffleList(largeRoomBag);

        // The Rooms parent is made once and reused. It sits beside this object under the same
        // parent, at that parent's origin.
        spawnParent = spawnParent != null ? spawnParent : new GameObject("Rooms").transform;
        spawnParent.SetParent(transform.parent);
        spawnParent.transform.position = transform.parent.position;
        spawnParent.transform.localPosition = Vector3.zero;

        context = Dungeon_Bootstrap.GetInstance().GetDungeonContext();
        map = context.currentMap;

        // Only origin cells spawn rooms. ToList snapshots the query before any rooms are added.
        foreach (Dungeon_Cell cell in map.mapData.Where(cell => cell.isOrigin).ToList())
        {
            context.roomsGo.Add(CreateRoomInstance(cell));
            var lastRoom = context.roomsGo.Last();

            foreach (var mesh in lastRoom.GetComponentsInChildren<Mesh_Combiner>())
                mesh.CombineRoom();

            // Spawn rooms are also registered on the map as spawn points.
            if (cell.GetRoomType() == RoomType.SPAWN)
            {
                map.spawnsTransforms.Add(lastRoom.transform);
            }
        }

        // In tutorial mode the rooms are built, but the whole Rooms parent is hidden.
        if (tuto) spawnParent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the live list, so it reflects later ClearRooms or generation calls.
    /// </summary>
    public List<Enemy_Spawner> GetAllSpawners()
    {
        return allSpawners;
    }
}
