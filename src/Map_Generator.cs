/*
 * Drives dungeon generation from a room count, player count and seed: from a debug setup on start,
 * from the "Generate Map" input action, or from a caller that passes a lobby. Setup must run
 * first, from Start or from a caller, because it fetches the context, room instancer and input
 * action that generation uses. GenerateFromServer registers new runtime settings on the bootstrap,
 * builds and configures the map, places spawn rooms, resolves doors and rebuilds the layout. It
 * then optionally spawns a local player and notifies subscribers through three delegates.
 */
using Online.Client;
using Online.Shared.Game;
using System;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.InputSystem;

public class Map_Generator : MonoBehaviour
{
    [Header("Debug")]
    [SerializeField] private bool generateOnStart = false;
    [SerializeField] private int nbPlayer = 0;
    [SerializeField] private int nbRoom = 0;
    [SerializeField] private int seed = 0;
    [SerializeField] private bool randomSeed = true;
    [SerializeField] private bool spawnPlayer = false;
    [SerializeField] private bool tuto = false;
    [SerializeField] private bool generateContext = false;

    // references
    private Dungeon_Generator dungeonGenerator;
    private Room_Instanciate roomInstanciator;
    private Spawn_Generation spawnGeneration;
    private Dungeon_Context context;

    // Managers & Inputs
    private InputAction generateAction;

    public ResetMinimap minimapDelegate;
    public delegate void ResetMinimap();

    public SetupPlayers setupPlayers;
    public delegate void SetupPlayers();

    public SetupGameLoop gameLoopDelegate;
    public delegate void SetupGameLoop();

    private bool isSetupDone = false;
    private GameObject spawnedPlayer;

    private void Start()
    {
        // Lets a caller run Setup before Start without Setup running twice.
        if (!isSetupDone)
        {
            Setup();
        }
    }

    public void Setup()
    {
        if (generateContext)
        {
            // Replaces the context before it is read below, so this component and the
            // Spawn_Generation created later both use the new one.
            Dungeon_Bootstrap.GetInstance().dungeonContext = ScriptableObject.CreateInstance<Dungeon_Context>();
        }

        // Initializations
        generateAction = InputSystem.actions.FindAction("Generate Map");
        context = Dungeon_Bootstrap.GetInstance().GetDungeonContext();
        roomInstanciator = gameObject.GetComponent<Room_Instanciate>();

        spawnGeneration = new Spawn_Generation();
        isSetupDone = true;
        if (generateOnStart)
        {
            if(randomSeed)
            {
                // Random.Range with int arguments excludes the upper bound, so int.MaxValue itself
                // is never drawn.
                seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            }
            GenerateFromServer(nbRoom, nbPlayer, seed);
        }
    }

    private void Update()
    {
        // Handle keyboard input for generation
        if (generateAction.WasPressedThisFrame())
        {
            if (randomSeed)
            {
                seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            }
            GenerateFromServer(nbRoom, nbPlayer, seed);
        }
    }

    public System.Collections.Generic.List<Transform> GenerateFromServer(int _nbRoom, int _nbPlayer, int _seed, LobbyObject _lobby = null)
    {

        // reset the MiniMap
        minimapDelegate?.Invoke();
        // The previous run's settings object is destroyed before the new settings are created.
        Dungeon_Bootstrap.GetInstance().ResetRuntimeGenerationSettings();

        Generation_Settings settings = ScriptableObject.CreateInstance<Generation_Settings>();
        settings.nbRoom = _nbRoom;
        settings.nbPlayers = _nbPlayer;
        // Random seeding is turned off so that the seed passed in is the one used.
        settings.useRandomSeed = false;
        settings.seed = _seed;
        // Must be registered before the spawn step, which reads nbPlayers from these runtime
        // settings.
        Dungeon_Bootstrap.SetRuntimeGenerationSettings(settings);

        // Create the dungeon generator
        dungeonGenerator = new Dungeon_Generator();

        // Generate the dungeon
        Dungeon_Map map = dungeonGenerator.GenerateDungeon();
        context.currentMap = map;
        map.ConfigureRooms();

        // Compute the spawn rooms
        spawnGeneration.ComputeBoundingBox();
        spawnGeneration.GenerateSpawnRooms();
        // The first box placed the spawns and cached the map in spawnGeneration; this second one
        // also covers the spawn cells just added.
        spawnGeneration.ComputeBoundingBox();

        context.currentMap.ComputeRoomsDoors();
        context.currentMap.ComputeDoorsToRoom();

        // Generate the dungeon layout
        roomInstanciator.ClearRooms();
        roomInstanciator.GenerateDungeonLayout(tuto);

        if (spawnPlayer)
        {
            // Uses the first spawn transform, so at least one spawn must exist when spawnPlayer is
            // set. The player of the previous generation is replaced, at once: setupPlayers below
            // counts the players.
            DestroyImmediate(spawnedPlayer);
            spawnedPlayer = Instantiate(Dungeon_Bootstrap.GetInstance().playerPrefab, context.currentMap.spawnsTransforms[0].position + new Vector3(0, 1.22f, 0), Quaternion.identity);
            setupPlayers?.Invoke();
        }

        // Instanciate rooms prefabs

        Room_Creation.instance.RoomGeneration(context, _lobby);

        // Runs after room content is created; with no subscriber the null-conditional skips it, as
        // it does for the other two delegates.
        gameLoopDelegate?.Invoke();
        return context.currentMap.spawnsTransforms;
    }

    public System.Collections.Generic.List<Enemy_Spawner> GetAllSpawners()
    {
        return roomInstanciator.GetAllSpawners();
    }
    public Spawn_Generation GetSpawnGeneration()
    {
        return spawnGeneration;
    }
}
