/*
 * Streams rooms in and out around a player. Start takes the player from the network lobby's client
 * object, and ChangePlayer can swap it later. Every frame, Update activates or deactivates each
 * room in the dungeon context by its straight-line distance to that player.
 */
using UnityEngine;
using Online.Client;
using Online.Shared.Game;

public class Room_Stream_Manager : MonoBehaviour
{
    [SerializeField] Transform player;

    private void Start()
    {
        // If no lobby is found, the player stays as set in the Inspector and an error is logged.
        if (NetworkClient.GetInstance().GetLobby().TryGet(out LobbyObject lobbyObject))
        {
            player = lobbyObject.GetClientObject().transform;
            return;
        }
        Debug.LogError("<color=red> there is no lobby found. </color>");
        
    }

    private void Update()
    {
        if (player == null)
        {
            Debug.LogError("<color=red> the player is not defined in the stream Manager. </color>");
            return;
        }

        var allRooms = Dungeon_Bootstrap.GetInstance().GetDungeonContext().roomsGo;
        if (allRooms.Count == 0)
        {
            Debug.Log("<color=red> there is no gameObject for the rooms !!!!!!</color>");
            return;
        }

        foreach (GameObject room in allRooms)
        {
            float dist = Mathf.Abs(Distance(player.gameObject, room));
            Debug.Log($"<color=magenta> the room {room.name} is at {dist} unit from the player </color>");
            // Between 70 and 75 units is a dead zone: a room at 72 keeps its current state, so
            // rooms near the edge do not flip every frame.
            if(dist > 75f)
            {
                Debug.Log($"<color=orange> the room {room.name} has been desactivated </color>");
                room.SetActive(false);
            }
            else if(dist <= 70f)
            {
                Debug.Log($"<color=green> the room {room.name} has been activated </color>");
                room.SetActive(true);
            }
        }
       
    }

    /// <summary>
    /// Euclidean distance between the two root positions with height included, so a room far above
    /// or below counts as distant.
    /// </summary>
    private float Distance(GameObject a, GameObject b)
    {
        Vector3 A = a.transform.position;
        Vector3 B = b.transform.position;

        float x = Mathf.Pow(B.x - A.x, 2);
        float y = Mathf.Pow(B.y - A.y, 2);
        float z = Mathf.Pow(B.z - A.z, 2);

        return Mathf.Sqrt(x + y + z);
    }

    public void ChangePlayer(Transform _newPlayer)
    {
        player = _newPlayer;
    }
}
