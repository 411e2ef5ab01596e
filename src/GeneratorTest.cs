/*
 * Regenerates the whole dungeon at start and whenever the "Generate Map" input action is pressed.
 * Generate runs the same pipeline as Map_Generator, but creates no generation settings and spawns
 * no player. It builds the grid map, configures rooms, adds spawn rooms, resolves doors, rebuilds
 * the room layout and creates room content, then hands the map to any subscribed delegate.
 */
using Online.Client;
using Online.Shared.Game;
using System.Collections.Generic;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class GeneratorTest : MonoBehaviour
{
    public delegate void SetupGameLoop(Dungeon_Map map);

    [SerializeField] private RawImage miniMap;

    // references
    private Dungeon_Generator dungeonGenerator;
    private Room_Instanciate roomInstanciator;
    private Spawn_Generation spawnGeneration;
    private Dungeon_Context context;

    // Managers & Inputs
    private InputAction generateAction;

    public SetupGameLoop gameLoopDelegate;

    private void Start()
    {
        // Initializations
        generateAction = InputSystem.actions.FindAction("Generate Map");
        // Needs the bootstrap instance to exist, which is set in the bootstrap's Awake.
        context = Dungeon_Bootstrap.GetInstance().GetDungeonContext();
        roomInstanciator = gameObject.GetComponent<Room_Instanciate>();

        spawnGeneration = new Spawn_Generation();
        Generate();
    }

    private void Update()
    {
        // Handle keyboard input for generation
        if (generateAction.WasPressedThisFrame())
        {
            Generate();
        }
    }

    public List<Transform> Generate()
    {
        // reset the MiniMap
        miniMap.texture = null;
        Dungeon_Bootstrap.GetInstance().ResetRuntimeGenerationSettings();
        // Create the dungeon generator
        dungeonGenerator = new Dungeon_Generator();
        // Generate the dungeon
        Dungeon_Map map = dungeonGenerator.GenerateDungeon();
        context.currentMap = map;
        map.ConfigureRooms();
        // Compute the spawn rooms
        spawnGeneration.ComputeBoundingBox();
        spawnGeneration.GenerateSpawnRooms();
        // The first box places the spawns and caches the map in spawnGeneration; this second one
        // also covers the spawn cells just added.
        spawnGeneration.ComputeBoundingBox();
        context.currentMap.ComputeRoomsDoors();
        context.currentMap.ComputeDoorsToRoom();
        // Generate the dungeon layout
        roomInstanciator.ClearRooms();
        roomInstanciator.GenerateDungeonLayout(false);
        Room_Creation.instance.RoomGeneration(context);
        // spawnGeneration.map is the map cached by the last ComputeBoundingBox, the same object as
        // context.currentMap here.
        gameLoopDelegate?.Invoke(spawnGeneration.map);
        return context.currentMap.spawnsTransforms;
    }
}
