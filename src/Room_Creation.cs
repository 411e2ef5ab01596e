/*
 * Turns the dungeon map into room grids and their visuals. Awake registers the single instance and
 * builds three name-to-prefab lookups. RoomGeneration reseeds Unity's random generator, then
 * visits each origin cell that has matching Room_Data. For every roof it builds a Room_Grid, hands
 * it to a Room_Visual to place doors and contents, toggles the enemy and grass roots and attaches
 * a gizmo drawer. The lookups are exposed through getters.
 */
using System.Collections.Generic;
using Online.Shared.Game;
using UnityEngine;

public class Room_Creation : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject and leaves this reference
    /// unchanged.
    /// </summary>
    public static Room_Creation instance;

    [Header("Prefabs")]
    [SerializeField] private GameObject wallPrefab;
    [SerializeField] private GameObject doorPrefab;
    [SerializeField] private ChestEntity chestPrefab;
    [SerializeField] private List<DropTable> dropTables;

    [Header("Prefabs Tab")]
    [SerializeField] private GameObject[] platformsPrefabsTab;
    [SerializeField] private GameObject[] propsPrefabsTab;
    [SerializeField] private GameObject[] stuffPrefabTab;
    private Dictionary<string, GameObject> platformPrefab = new ();
    private Dictionary<string, GameObject> propPrefab = new ();
    private Dictionary<string, GameObject> stuffPrefab = new ();

    [Header("Room Data")]
    [SerializeField] private Room_Data[] roomDatas;
    
    [Header("")]
    [SerializeField] private bool isObjectSpawned = true;
    [SerializeField] private bool isChestSpawned = true;
    [SerializeField] private bool isGrassSpawned = true;
    [SerializeField] private bool isEnemySpawned = true;
    
    /// <summary>
    /// Passed to every DoorPlacement call in one generation and cleared at its start, so it carries
    /// across rooms but not across generations.
    /// </summary>
    private HashSet<(Vector2Int, Vector2Int)> _instantiatedDoors 
        = new HashSet<(Vector2Int, Vector2Int)> ();

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        
        BuildDictionaries(platformsPrefabsTab, platformPrefab , DicoName.Platform);
        BuildDictionaries(propsPrefabsTab, propPrefab, DicoName.Props);
        BuildDictionaries(stuffPrefabTab, stuffPrefab, DicoName.Stuff);
    }

    public void RoomGeneration(Dungeon_Context dungeon, LobbyObject _lobby =null)
    {
        // Reseeding first makes the drop-table picks and every Room_Grid placement repeat for the
        // same seed, as long as the order of Random calls stays the same. Any new Random call
        // added before them shifts all later results.
        Random.InitState(Dungeon_Bootstrap.GetInstance().GetRuntimeGenerationSettings().seed);

        _instantiatedDoors.Clear();

        foreach (Dungeon_Cell cell in dungeon.currentMap.mapData)
        {
            if (!cell.isOrigin) continue;
            Room_Data roomData = GetRoomData(cell.GetPrefabName());

            List<Room_Grid> roomGrids = new List<Room_Grid>();

            if (roomData != null)
            {
                // One grid per roof index. The list is re-stored on the cell on each pass, so
                // GetRoomGrid()[i] is the grid just added.
                for(int i = 0; i < roomData.roofCount; i++)
                {
                    // 1. Logic (grid) that lives INSIDE the prefab
                    roomGrids.Add(
                        new Room_Grid(
                            roomData,
                            i )
                        );

                    // 2. Store inside the cell instance
                    cell.SetRoomGrid(roomGrids);

                    // 3. Create Visual Instance
                    Room_Visual visualManager = new Room_Visual(cell.GetRoomGrid()[i]);

                    // 4. Place doors
                    visualManager.DoorPlacement(
                        cell,
                        dungeon,
                        doorPrefab,
                        wallPrefab,
                        cell.GetDoorStart(),
                        _instantiatedDoors
                    );

                    // A table is picked per roof and is null when the list is null or empty; the
                    // integer Random.Range excludes its max, so a count of 3 yields indices 0 to
                    // 2.
                    DropTable table =
                        dropTables != null && dropTables.Count > 0
                            ? dropTables[Random.Range(0, dropTables.Count)]
                            : null;

                    // 5. Place internal objects
                    visualManager.SetRoomVisual(cell.GetInsideStart(), isObjectSpawned, isChestSpawned, table, _lobby);

                    // These toggles act on the cell's shared roots, so they are reapplied with the
                    // same value once per roof.
                    if (isEnemySpawned)
                    {
                        cell.GetEnemyStart().gameObject.SetActive(true); 
                    }
                    else
                    {
                        cell.GetEnemyStart().gameObject.SetActive(false);
                    }
                    
                    if (isGrassSpawned)
                    {
                        cell.GetGrassStart().gameObject.SetActive(true);
                    }
                    else
                    {
                        cell.GetGrassStart().gameObject.SetActive(false);
                    }

                    // A new RoomGridGizmos is added for every roof, so a room with two roofs gets
                    // two components on the same start object.
                    cell.GetStart().gameObject.AddComponent<RoomGridGizmos>().Init(cell.GetRoomGrid()[i]);
                }
            }
            else
            {
                Debug.Log("No RoomData for " + cell.GetRoomType());
            }
        }
    }

    /// <summary>
    /// Keys each prefab by the name read from a data component: Set_Object_Data for platforms,
    /// Set_Platform_Data for props and stuff. A repeated name overwrites the earlier entry, so the
    /// last prefab wins.
    /// </summary>
    private void BuildDictionaries(GameObject[] _tab, Dictionary<string, GameObject> _dico, DicoName _name)
    {
        _dico.Clear();

        foreach (var prefab in _tab)
        {
            string name = "";

            switch (_name)
            {
                case DicoName.Platform:
                    name = prefab.GetComponent<Set_Object_Data>().name;
                    break;

                case DicoName.Props:
                case DicoName.Stuff:
                    name = prefab.GetComponent<Set_Platform_Data>().name;
                    break;
            }

            if (name == null)
            {
                Debug.LogError("Missing Data on prefab");
                continue;
            }

            _dico[name] = prefab; 
        }
    }


    /// <summary>
    /// Linear search that returns the first Room_Data whose roomName matches; a null return makes
    /// RoomGeneration log and skip that cell.
    /// </summary>
    private Room_Data GetRoomData(string name)
    {
        foreach(var room in roomDatas)
        {
            if(room.roomName == name.ToString())
            {
                return room;
            }
        }
        return null;
    }

    /// <summary>
    /// Logs and returns null on a miss, so callers must handle a missing prefab.
    /// </summary>
    public GameObject GetPrefabFromDico(Dictionary<string, GameObject> dicoPrefab,string id)
    {
        if (dicoPrefab.TryGetValue(id, out GameObject prefab))
        {
            return prefab;
        }
        Debug.Log("Prefab not found: " + id);
        return null;
    }
    
     public Dictionary<string, GameObject> GetPlatformDico()
    {
        return platformPrefab;
    }
    
     public Dictionary<string, GameObject> GetPropsDico() {
        return propPrefab;
    }
    
    public Dictionary<string, GameObject> GetStuffDico() {
        return stuffPrefab;
    }
}
