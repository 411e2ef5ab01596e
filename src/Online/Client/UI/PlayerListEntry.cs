/*
 * One row of the current-lobby player list. Setup records the player ID, caches NetworkClient,
 * colours the name to mark the local player, and applies the captain state taken from the client's
 * lobby. SetupCaptain is called again when the captain changes: it shows the marker on the
 * captain's row and gives a local captain promote and kick buttons on the other rows, each sending
 * a packet that carries this row's ID. Setup must run first, because the other methods read id and
 * client.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using LiteNetLib;
using LiteNetLib.Utils;
using Online.Shared.Networking;
using Online.Shared.Game;


namespace Online.Client.UI
{
    public class PlayerListEntry : MonoBehaviour
    {
        [Header("Player Name")]
        [SerializeField]
        private TextMeshProUGUI playerNameText;


        [Space]
        [SerializeField]
        private Color playerColour;
        [SerializeField]
        private Color otherColour;


        [Header("Captain")]
        [SerializeField]
        private Image captainMarkerLogo;


        [Space]
        [SerializeField]
        private Button makeCaptainButton;
        [SerializeField]
        private Button kickPlayerButton;


        private int id;


        private NetworkClient client;


        public void Setup(int _id, string _nickname)
        {
            id = _id;


            client = NetworkClient.GetInstance();
            // -1 stands in for the captain when the client has no lobby.
            int captainID = -1;
            if (client.GetLobby().TryGet(out LobbyObject lobby))
            {
                captainID = lobby.GetData().GetCaptainID();
            }


            SetName(_nickname);
            SetNameColour();
            SetupCaptain(captainID);
        }


        public void SetName(string _name)
        {
            playerNameText.text = _name;
        }


        public int GetID()
        {
            return id;
        }

        
        private void SetNameColour()
        {
            playerNameText.color = (id == client.GetID()) ? playerColour : otherColour;
        }


        private void ShowCaptainMarker(bool _show)
        {
            captainMarkerLogo.enabled = _show;
        }


        public void SetupCaptain(int _captainID)
        {
            bool sameID = id == client.GetID();
            bool captainState = id == _captainID;
            // For example, if client 3 is the captain, the row for player 5 hides its marker and
            // shows both buttons, while the row for player 3 shows the marker and hides the
            // buttons because it is the client's own row.
            bool clientIsCaptain = client.GetID() == _captainID;


            ShowCaptainMarker(captainState);


            if (clientIsCaptain && !sameID)
            {
                makeCaptainButton.gameObject.SetActive(true);
                makeCaptainButton.onClick.AddListener(SetCaptain);
                
                kickPlayerButton.gameObject.SetActive(true);
                kickPlayerButton.onClick.AddListener(KickPlayer);
            }
            else
            {
                makeCaptainButton.gameObject.SetActive(false);
                // Removing the listeners as well as hiding the buttons means a row on a client
                // that is no longer captain sends nothing.
                makeCaptainButton.onClick.RemoveAllListeners();

                kickPlayerButton.gameObject.SetActive(false);
                kickPlayerButton.onClick.RemoveAllListeners();
            }
        }


        private void SetCaptain()
        {
            NetDataWriter writer = new NetDataWriter();
            writer.Put((byte)ClientPacketType.PromoteCaptain);
            // The packet is laid out as the type byte followed by the int ID of the row's player;
            // KickPlayer uses the same layout.
            writer.Put(id);


            client.SendPacketToServer(writer, DeliveryMethod.ReliableUnordered);
            Shared.Utils.Logs.WritePacketSending(Shared.Utils.Logs.IMPORTANCE_LEVEL.HIGH, "CLIENT", ClientPacketType.PromoteCaptain, writer);
        }


        private void KickPlayer()
        {
            NetDataWriter writer = new NetDataWriter();
            writer.Put((byte)ClientPacketType.KickPlayer);
            writer.Put(id);


            client.SendPacketToServer(writer, DeliveryMethod.ReliableUnordered);
            Shared.Utils.Logs.WritePacketSending(Shared.Utils.Logs.IMPORTANCE_LEVEL.HIGH, "CLIENT", ClientPacketType.KickPlayer, writer);
        }
    }
}
