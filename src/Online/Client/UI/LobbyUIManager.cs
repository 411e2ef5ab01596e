/*
 * Drives the lobby menus from NetworkClient events. ChangeUIState shows the creation and list
 * panels when connected, the current-lobby panel when in a lobby, and hides the background in
 * game. The buttons build create, list, leave and start requests and send them to the server, and
 * the replies come back as events for the lobby list, errors and successes. On joining,
 * OnClientJoinedLobby subscribes to that Lobby's events so the player rows, captain markers,
 * header and colour picker follow it; OnClientLeftLobby and OnDestroy detach those handlers again.
 * Two dictionaries map lobby IDs and player IDs to the UI objects spawned for them.
 */
using System.Collections.Generic;
using UnityEngine;
using LiteNetLib;
using LiteNetLib.Utils;
using Online.Shared.Game;
using UnityEngine.UI;
using Online.Shared.Networking;
using Online.Shared.Utils;
using TMPro;


namespace Online.Client.UI
{
    public class LobbyUIManager : MonoBehaviour
    {
        [Header("Lobby Creation")]
        [SerializeField]
        private GameObject lobbyCreationPanel;
        [SerializeField]
        private TMP_InputField lobbyNameInput;
        [SerializeField]
        private TMP_InputField lobbyCapacityInput;
        [SerializeField]
        private Button createLobbyButton;


        [Header("Lobby List")]
        [SerializeField]
        private GameObject lobbyListPanel;
        [SerializeField]
        private GameObject lobbyPrefab;
        [SerializeField]
        private Transform lobbyList;
        [SerializeField]
        private Button requestLobbyListButton;


        [Header("Current Lobby")]
        [SerializeField]
        private GameObject currentLobbyPanel;
        [SerializeField]
        private TMP_InputField lobbyName;
        [SerializeField]
        private TMP_InputField lobbyCapacity;
        [SerializeField]
        private Button startGameButton;
        [SerializeField]
        private GameObject playerUIPrefab;
        [SerializeField]
        private Transform playerList;
        [SerializeField]
        private Button leaveLobbyButton;


        [Space]
        [SerializeField]
        private Color_Selector selector;


        [Header("Popups")]
        [SerializeField]
        private PopupUIManager errorManager;
        [SerializeField]
        private PopupUIManager successManager;


        [Header("Misc")]
        [SerializeField]
        private GameObject background;
        [SerializeField]
        private GameObject player1;
        [SerializeField]
        private GameObject player2;


        private NetworkClient net;


        /// <summary>
        /// Maps lobby IDs to their list rows and is used to skip duplicates.
        /// </summary>
        private Dictionary<string, GameObject> lobbies;
        /// <summary>
        /// Maps player IDs to their row objects, so removal and captain updates can find them.
        /// </summary>
        private Dictionary<int, GameObject> players;


        /// <summary>
        /// One-shot flag: the skin is chosen on the first frame spent in a lobby and is never reset
        /// here.
        /// </summary>
        private bool changedSkin;


        private void Start()
        {
            net = NetworkClient.GetInstance();
            lobbies = new Dictionary<string, GameObject>();
            players = new Dictionary<int, GameObject>();


            net.onStateChange += ChangeUIState;
            net.onLobbyJoined += OnClientJoinedLobby;
            net.onLobbyLeft += OnClientLeftLobby;
            net.onLobbyListReception += UpdateLobbyList;
            net.onErrorReception += OnErrorReceive;
            net.onSuccessReception += OnSuccessReceive;
            net.onTeamColourChange += SetTeamColour;


            createLobbyButton.onClick.AddListener(CreateLobby);
            requestLobbyListButton.onClick.AddListener(RequestLobbyList);
            leaveLobbyButton.onClick.AddListener(LeaveLobby);
            startGameButton.onClick.AddListener(StartGame);


            HideAll();
            // The current state is applied at once because the client may already be past its
            // first state when this component starts; otherwise every panel would stay hidden
            // until the next change.
            ChangeUIState(net.GetState());
        }


        private void Update()
        {
            if (!changedSkin && net && net.GetState() == NetworkClient.ClientState.IN_LOBBY)
            {
                changedSkin = true;


                // An even client ID shows player1 and an odd one shows player2, so ID 4 shows
                // player1 and ID 7 shows player2.
                player1.SetActive(net.GetID() % 2 == 0 ? true : false);
                player2.SetActive(net.GetID() % 2 == 0 ? false : true);
            }
        }


        private void OnDestroy()
        {
            if ((net = NetworkClient.GetInstance()) != null)
            {
                net.onStateChange -= ChangeUIState;
                net.onLobbyJoined -= OnClientJoinedLobby;
                net.onLobbyLeft -= OnClientLeftLobby;
                net.onLobbyListReception -= UpdateLobbyList;
                net.onErrorReception -= OnErrorReceive;
                net.onSuccessReception -= OnSuccessReceive;
                net.onTeamColourChange -= SetTeamColour;

                // The lobby may outlive this component: its handlers are detached here too.
                if (net.GetLobby().TryGet(out LobbyObject lobbyObject))
                {
                    DetachFromLobby(lobbyObject.GetData());
                }
            }
        }


        private void ChangeUIState(NetworkClient.ClientState _newState)
        {
            // Every change first hides all three panels, so a state with no case here leaves them
            // all hidden. The background is hidden for IN_GAME and is never shown again by this
            // code.
            HideAll();


            switch (_newState)
            {
                case NetworkClient.ClientState.CONNECTED:
                    ShowLobbyMenu();
                    break;


                case NetworkClient.ClientState.IN_LOBBY:
                    ShowCurrentLobby();
                    break;


                case NetworkClient.ClientState.IN_GAME:
                    HideBackground();
                    break;
            }
        }


        private void HideAll()
        {
            lobbyCreationPanel.SetActive(false);
            lobbyListPanel.SetActive(false);
            currentLobbyPanel.SetActive(false);
        }


        private void HideBackground()
        {
            background.SetActive(false);
        }


        private void ShowLobbyMenu()
        {
            lobbyListPanel.SetActive(true);
            lobbyCreationPanel.SetActive(true);
        }


        private void ShowCurrentLobby()
        {
            currentLobbyPanel.SetActive(true);
        }





        private void CreateLobby()
        {
            string lobbyNameString = lobbyNameInput.text;
            string lobbyCapacityString = lobbyCapacityInput.text;


            if (!string.IsNullOrEmpty(lobbyNameString))
            {
                // The capacity must parse as an unsigned integer, so "-1" and "abc" are rejected,
                // while "0" passes and is sent.
                if (!string.IsNullOrEmpty(lobbyCapacityString) && uint.TryParse(lobbyCapacityString, out uint lobbyCapacity))
                {
                    NetDataWriter writer = new NetDataWriter();
                    writer.Put((byte)ClientPacketType.CreateLobby);
                    writer.Put(lobbyNameString);
                    // The packet is laid out as the type byte, the name string, then the uint
                    // capacity.
                    writer.Put(lobbyCapacity);


                    net.SendPacketToServer(writer, DeliveryMethod.ReliableUnordered);
                    Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, "CLIENT", ClientPacketType.CreateLobby, writer);
                }
                else
                    errorManager.ShowMessage("Invalid lobby capacity", "The lobby capacity is not correct.");
            }
            else
                errorManager.ShowMessage("Invalid lobby name", "The lobby name can't be null.");
        }


        private void AddLobbyToList(Lobby _lobby)
        {
            // A lobby with ID "-1" is skipped, and so is an ID already present in the list.
            if (_lobby.GetID() != "-1" && !lobbies.ContainsKey(_lobby.GetID()))
            {
                GameObject prefab = Instantiate(lobbyPrefab, lobbyList);
                LobbyListEntry entry = prefab.GetComponent<LobbyListEntry>();
                entry.Setup(_lobby);
                lobbies.Add(entry.GetID(), prefab);


                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, "CLIENT", "Adding Lobby to the list : [id={0}, name={1}, players={2}/{3}]", _lobby.GetID(), _lobby.GetName(), _lobby.GetPlayers().Count, _lobby.GetCapacity());
            }
        }


        private void UpdateLobbyList(List<Lobby> _lobbies)
        {
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, "CLIENT", "Refreshing lobbies list : [count={0}]", _lobbies.Count);


            lobbies.Clear();


            // Object.Destroy takes effect at the end of the frame, so childCount does not shrink
            // during this loop and every old row gets destroyed.
            for (int i = 0; i < lobbyList.childCount; i++)
                Destroy(lobbyList.GetChild(i).gameObject);


            foreach (Lobby lobby in _lobbies)
                AddLobbyToList(lobby);
        }


        private void RequestLobbyList()
        {
            net.SendRequestLobbyList();
        }


        private void OnClientJoinedLobby()
        {
            // These handlers stay attached until OnClientLeftLobby (or OnDestroy) finds the same
            // lobby to detach them from.
            if (net.GetLobby().TryGet(out LobbyObject lobbyObject))
            {
                // These Lobby events drive the player rows, captain markers, header and colour
                // picker for as long as the client stays in this lobby.
                Lobby lobby = lobbyObject.GetData();
                lobby.onPlayerJoined += AddPlayerToLobby;
                lobby.onPlayerLeft += RemovePlayerFromLobby;
                lobby.onLobbyCaptainChanged += ChangeLobbyCaptain;
                lobby.onLobbyUpdated += UpdateCurentLobby;
                lobby.onColourChange += UpdateColourPicker;


                // The picker starts from the lobby's colours and their mask.
                selector.Setup(lobby.GetColours(), lobby.GetColoursMask());
            }
        }


        private void OnClientLeftLobby()
        {
            // The rows are cleared while the lobby can still be found, since ClearLobby only acts
            // when net still returns one.
            ClearLobby();

            if (net.GetLobby().TryGet(out LobbyObject lobbyObject))
            {
                DetachFromLobby(lobbyObject.GetData());


                selector.Reset();
            }
        }


        private void DetachFromLobby(Lobby _lobby)
        {
            _lobby.onPlayerJoined -= AddPlayerToLobby;
            _lobby.onPlayerLeft -= RemovePlayerFromLobby;
            _lobby.onLobbyCaptainChanged -= ChangeLobbyCaptain;
            _lobby.onLobbyUpdated -= UpdateCurentLobby;
            _lobby.onColourChange -= UpdateColourPicker;
        }


        private void UpdateCurentLobby(string _lobbyID)
        {
            if (net.GetLobby().TryGet(out LobbyObject lobbyObject))
            {
                Lobby lobby = lobbyObject.GetData();
                lobbyName.text = lobby.GetName();
                // Same two-digit "count/capacity" format as the browser rows.
                lobbyCapacity.text = string.Format("{0:D2}/{1:D2}", lobby.GetPlayersCount(), lobby.GetCapacity());
                // The button component is switched on only for the captain, so other players
                // cannot press it even though it remains visible.
                startGameButton.enabled = lobby.GetCaptainID() == net.GetID();
            }
        }


        private void AddPlayerToLobby(string _lobbyID, Player _player)
        {
            if (net.GetLobby().TryGet(out LobbyObject lobbyObject))
            {
                // The event must be for the lobby the client is in, and both IDs must pass
                // ID.CheckID; each failure shows its own error code.
                if (ID.CheckID(_lobbyID) && lobbyObject.GetID() == _lobbyID && ID.CheckID(_player.GetID()))
                {
                    if (!players.ContainsKey(_player.GetID()))
                    {
                        GameObject prefab = Instantiate(playerUIPrefab, playerList);


                        PlayerListEntry entry = prefab.GetComponent<PlayerListEntry>();
                        entry.Setup(_player.GetID(), _player.GetNickname());


                        players.Add(_player.GetID(), prefab);


                        Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, "CLIENT", "Adding Player to the lobby : [id={0}, nickname={1}]", _player.GetID(), _player.GetNickname());
                    }
                    else
                        errorManager.ShowMessage("Internal error - PAI", "The player is already in the lobby (at least in the UI).");
                }
                else
                    errorManager.ShowMessage("Internal error - XID", "Any of the given ID is not passing the tests.");
            }
            else
                errorManager.ShowMessage("Internal error - NLO", "No Lobby Object has been found linked to the NetworkClient.");
        }


        private void RemovePlayerFromLobby(string _lobbyID, int _id)
        {
            // Only the lobby ID's format is checked here, not whether it matches the current
            // lobby.
            if (ID.CheckID(_lobbyID))
            {
                if (players.TryGetValue(_id, out GameObject entry))
                {
                    Destroy(entry);
                    players.Remove(_id);
                }
                else
                    errorManager.ShowMessage("Internal error - PNL", "The player was already not in the lobby.");
            }
        }


        private void LeaveLobby()
        {
            NetDataWriter writer = new NetDataWriter();
            // The packet holds only the type byte; the UI itself changes when the onLobbyLeft and
            // state events arrive.
            writer.Put((byte)ClientPacketType.LeaveLobby);


            net.SendPacketToServer(writer, DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, "CLIENT", ClientPacketType.LeaveLobby, writer);
        }


        private void ClearLobby()
        {
            if (net.GetLobby().TryGet(out LobbyObject lobbyObject))
            {
                // The keys are copied first because RemovePlayerFromLobby removes entries from
                // players, and changing a dictionary while enumerating it throws.
                List<int> keys = new List<int>(players.Keys);


                foreach (int key in keys)
                    RemovePlayerFromLobby(lobbyObject.GetID(), key);


                players.Clear();
            }
        }


        private void ChangeLobbyCaptain(string _lobbyID, int _captainID)
        {
            // After the checks, every row refreshes both its captain marker and its promote and
            // kick buttons.
            if (net.GetLobby().TryGet(out LobbyObject lobbyObject) && ID.CheckID(_lobbyID) && _lobbyID == lobbyObject.GetID() && ID.CheckID(_captainID))
            {
                foreach (GameObject entryObject in players.Values)
                {
                    PlayerListEntry entry = entryObject.GetComponent<PlayerListEntry>();
                    entry.SetupCaptain(_captainID);
                }
            }
        }


        private void StartGame()
        {
            NetDataWriter writer = new NetDataWriter();
            // The packet holds only the type byte, and only the captain can press this button (see
            // UpdateCurentLobby).
            writer.Put((byte)ClientPacketType.StartGame);


            net.SendPacketToServer(writer, DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, "CLIENT", ClientPacketType.StartGame, writer);
        }


        private void UpdateColourPicker(ushort _mask)
        {
            selector.UpdateColourPicker(_mask);
        }


        private void SetTeamColour(Color _colour, int _index)
        {
            selector.SetTeamColour(_colour, _index);
        }


        /// <summary>
        /// The type argument is not used; only the title and the message are shown.
        /// </summary>
        private void OnErrorReceive(string _type, string _title, string _msg)
        {
            errorManager.ShowMessage(_title, _msg);
        }


        private void OnSuccessReceive(string _type, string _title, string _msg)
        {
            successManager.ShowMessage(_title, _msg);
        }
    }
}
