/*
 * One row of the lobby browser. Setup stores the Lobby, shows its name and a "count/capacity"
 * label, and wires the join button to send a JoinLobby packet carrying the lobby's ID to the
 * server. Setup must run before GetID or JoinLobby, because both read the stored lobby.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using LiteNetLib.Utils;
using LiteNetLib;
using UnityEngine.UI;
using Online.Shared.Game;
using Online.Shared.Networking;


namespace Online.Client.UI
{
    public class LobbyListEntry : MonoBehaviour
    {
        [Header("Lobby List Entry")]
        [SerializeField]
        private TextMeshProUGUI lobbyName;
        [SerializeField]
        private TextMeshProUGUI lobbyPlayers;
        [SerializeField]
        private Button joinButton;


        private Lobby lobby;


        public void Setup(Lobby _lobby)
        {
            lobby = _lobby;


            SetName(_lobby.GetName());
            SetPlayerCount(_lobby.GetPlayersCount(), _lobby.GetCapacity());


            joinButton.onClick.AddListener(JoinLobby);
        }


        private void SetName(string _name)
        {
            lobbyName.text = _name;
        }


        private void SetPlayerCount(int _count, uint _capacity)
        {
            // D2 pads to two digits, so 3 players of 8 show as "03/08"; values of three or more
            // digits print in full.
            lobbyPlayers.text = string.Format("{0:D2}/{1:D2}", _count, _capacity);
        }


        public string GetID()
        {
            return lobby.GetID();
        }


        public void JoinLobby()
        {
            NetDataWriter writer = new NetDataWriter();
            writer.Put((byte)ClientPacketType.JoinLobby);
            // The packet is laid out as the type byte followed by the lobby ID string.
            writer.Put(lobby.GetID());


            NetworkClient.GetInstance().SendPacketToServer(writer, DeliveryMethod.ReliableUnordered);
        }
    }
}
