using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Online.Client;

/// <summary>
/// Starts the shrinking zone once the map or the online game is ready. Ends the match when at most
/// one player is still alive.
/// </summary>
public class GameLoop_Manager : MonoBehaviour
{
    [SerializeField] private Map_Generator generator;
    [SerializeField] private Room_Instanciate roomInstanciate;
    private Dungeon_Bounding_Box boundingBox;
    private Zone_Manager zone;

    [Header("Zone Settings")]
    [SerializeField] private float prepTimer;
    [SerializeField] private float zoneClosingTimer;
    
    [Header("Win Settings")]
    [SerializeField] private short nbOfPlayers;

    [SerializeField] private List<Player_Health> players = new List<Player_Health>();
    [SerializeField] private bool startGameLoop = true;
    [SerializeField] private bool initZone = true;
    public delegate void GameOver();
    public GameOver gameOverDelegate;
    private bool gameFinished = false;
    private bool playerIsSolo;
    
    private Dungeon_Map myMap;

    private void Awake()
    {
        // get zone
        zone = transform.Find("Zone").GetComponent<Zone_Manager>();

        // Find the Map Generator
        generator = FindAnyObjectByType<Map_Generator>();

        // Find the Room Instanciate
        roomInstanciate = FindAnyObjectByType<Room_Instanciate>();

        if (startGameLoop)
        {
            // SetupGameLoop can be reached both from the generator callback and from onGameStart.
            generator.gameLoopDelegate = SetupGameLoop;
            // The player that the generator spawns offline.
            generator.setupPlayers = SetupPlayers;

            // A partir du moment ou la game est lancÈ est que les joueurs sont tous co
            if (NetworkClient.GetInstance())
            {
                NetworkClient.GetInstance().onGameStart += SetupGameLoop;
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        if(startGameLoop && NetworkClient.GetInstance())
        {
            // Subscribed in Start, after the Awake subscription, so on game start SetupGameLoop
            // runs before SetupPlayers.
            NetworkClient.GetInstance().onGameStart += SetupPlayers;
        }
    }

    public void SetupGameLoop()
    {
        // get map
        myMap = generator?.GetSpawnGeneration().map;

        // get box bounding
        boundingBox = Dungeon_Bootstrap.GetInstance().GetDungeonContext().boundingBox;

        // get pos middle
        Vector3 middlePos = roomInstanciate.GetRoomWorldPosition(myMap.mapData[boundingBox.centralCellIndex]);

        // get size
        float highest = boundingBox.Height > boundingBox.Width ? boundingBox.Height : boundingBox.Width;

        // initialize zone
        if (initZone)
        {
            // enable gameObject container
            zone.gameObject.SetActive(true);
            
            zone.InitZone(middlePos, highest, prepTimer, zoneClosingTimer);
            // send players ref
            zone.players = players;
        }
    }

    /// <summary>
    /// Reuses myMap from an earlier SetupGameLoop, so it must run after it. It ignores initZone and
    /// does not pass the players list.
    /// </summary>
    public void SetupGameLoopLater()
    {
        // get box bounding
        boundingBox = Dungeon_Bootstrap.GetInstance().GetDungeonContext().boundingBox;

        // get pos middle
        Vector3 middlePos = roomInstanciate.GetRoomWorldPosition(myMap.mapData[boundingBox.centralCellIndex]);

        // get size
        float highest = boundingBox.Height > boundingBox.Width ? boundingBox.Height : boundingBox.Width;

        // enable gameObject container
        zone.gameObject.SetActive(true);

        // initialize zone
        zone.InitZone(middlePos, highest, prepTimer, zoneClosingTimer);
    }

    public void SetupPlayers()
    {
        players = FindObjectsByType<Player_Health>(FindObjectsSortMode.None).ToList();
        // The zone holds the list that SetupGameLoop gave it: give it the new one.
        zone.players = players;

        // SetupZone
        foreach (Player_Health player in players)
        {
            player.SetupZoneInfo(zone);
        }

        // A match with at most one Player_Health counts as solo, and solo matches never run the
        // win check.
        playerIsSolo = players.Count > 1 ? false : true;
    }

    
    void Update()
    {
        if (players.Count > 1 && !gameFinished && !playerIsSolo)
        {
            CheckPlayersAlive();
        }
    }

    void CheckPlayersAlive()
    {
        // This local shadows the serialized field, which only stores the last count.
        short nbOfPlayers = 0;
        // verify le nombre de joueurs en vie
        foreach (Player_Health player in players)
        {
            // Destroyed players are not counted as alive.
            if (player != null)
            {
                if (!player.IsReallyDead())
                {
                    nbOfPlayers++;
                }
            }
        }
        this.nbOfPlayers = nbOfPlayers;
        

        // Using <= 1 also ends the game when simultaneous deaths leave nobody alive.
        if (nbOfPlayers <= 1)
        {
            StopGame();
        }
    }

    void StopGame()
    {
        // Set first so Update stops checking and StopGame runs only once.
        gameFinished = true;
        AudioManager.instance?.PlaySound("WinParty", this.gameObject, true);
        Time.timeScale = 0.5f;
        gameOverDelegate?.Invoke();
    }
}
