using Online.Client;
using Online.Shared.Game;
using UnityEngine;



public class RoomStreamManager : MonoBehaviour
{
    [SerializeField] private Transform player;

    void Start()
    {
        // The player is looked up once in Start. ChangePlayer must be used when it changes later.
        // Without a client (the server) there is no player to stream rooms around.
        if (!NetworkClient.GetInstance()) { enabled = false; return; }
        if(NetworkClient.GetInstance().GetLobby().TryGet(out LobbyObject lobbyObject))
        {
            player = lobbyObject.GetClientObject().transform.Find("Player").transform;
        }
        else
        {
            Debug.LogError("<color=red> there is no lobby found. </color>");
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (player == null)
        {
            Debug.LogError("<color=red> the player is not defined in the stream Manager. </color>");
            return;
        }
        // Every room in the context is checked against the player each frame.
        var allRooms = Dungeon_Bootstrap.GetInstance().GetDungeonContext().roomsGo;
        if (allRooms.Count == 0)
        {
            Debug.Log("<color=red> there is no gameObject for the rooms !!!!!!</color>");
            return;
        }
        else
        {
            for (int i = 0; i < allRooms.Count; i++)
            {
                GameObject current = allRooms[i];
                float distance = Mathf.Abs(Distance(player.gameObject, current));

                // Between 70 and 75 units a room keeps its current state. This gap stops rooms
                // flickering on and off at the boundary.
                if (distance > 75f)
                {
                    current.SetActive(false);
                }
                else if (distance <= 70f)
                {
                    current.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Plain 3D Euclidean distance between the two transforms' positions.
    /// </summary>
    private float Distance(GameObject a, GameObject b)
    {
        // Get the position of the player
        Vector3 playerPos = a.transform.position;

        // Get the position of the room
        Vector3 roomPos = b.transform.position;
        // Calculate the distance in x
        float x = Mathf.Pow(roomPos.x - playerPos.x, 2);
        // Calculate the distance in y
        float y = Mathf.Pow(roomPos.y - playerPos.y, 2);
        // Calculate the distance in z
        float z = Mathf.Pow(roomPos.z - playerPos.z, 2);
        // Return the square root of the sum of the squared differences
        return Mathf.Sqrt(x + y + z);
    }

    public void ChangePlayer(Transform _newPlayer)
    {
        player = _newPlayer;
    }

}
