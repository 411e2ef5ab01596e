/*
 * Connects the game client to a LiteNetLib server, dispatches each server packet by its leading
 * type byte, and writes the client's own packets through one shared writer. Connect starts the
 * manager and tries the server addresses in turn: each disconnect moves to the next address and
 * retries at once. Update polls network events whenever the state is not DISCONNECTED. The state
 * then advances through TRYING, CONNECTED, IN_LOBBY and IN_GAME as the matching packets arrive. A
 * single LobbyObject, created from a prefab and held in a Validator, receives lobby and in-game
 * updates, and C# events carry results to UI listeners.
 */
using LiteNetLib;
using LiteNetLib.Utils;
using Loot;
using Online.Shared.Game;
using Online.Shared.Networking;
using Online.Shared.Utils;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace Online.Client
{
    /// <summary>
    /// Component that is both the Unity-side client object and the LiteNetLib event listener, so
    /// every callback below runs inside net.PollEvents on the main thread.
    /// </summary>
    public class NetworkClient : MonoBehaviour, INetEventListener
    {
        //Constants
        private const int SERVER_PORT = 7777;
        /// <summary>
        /// Tag passed to every Logs call from this class.
        /// </summary>
        public const string CLIENT_TAG = "CLIENT";
        //NET
        private NetManager              net;
        /// <summary>
        /// Peer stored by OnPeerConnected and used by SendPacket. It is not cleared on disconnect,
        /// so SendPacket also checks the state before using it.
        /// </summary>
        private NetPeer                 server;
        /// <summary>
        /// One writer is reused by every Send method: each resets it, fills it, sends it and then
        /// logs its contents.
        /// </summary>
        private NetDataWriter           dataWriter;
        //CLIENT
        private bool                    isConnecting;
        /// <summary>
        /// Index into SERVER_ADDRESSES of the address being tried. OnPeerDisconnected advances it
        /// modulo the array length.
        /// </summary>
        private int                     ipIndex;
        /// <summary>
        /// Changed only through ChangeState, so onStateChange fires on every transition.
        /// </summary>
        private ClientState             state;
        /// <summary>
        /// Client ID given by the server in WelcomePlayer. It is -1 until then, and packet handlers
        /// compare it against player IDs to pick out the local player.
        /// </summary>
        private int                     id;
        /// <summary>
        /// Wrapper around the current LobbyObject. TryGet succeeds only while CreateLobby has
        /// validated it and RemoveLobby has not yet invalidated it.
        /// </summary>
        private Validator<LobbyObject>  lobby;
        /// <summary>
        /// Set through SetNickname and sent to the server by SendIntroduce.
        /// </summary>
        private string                  nickname;
        //Delegates
        public System.Action<ClientState>                   onStateChange;
        /// <summary>
        /// Receives the plain Lobby list built by HandleSendLobbyList. These are data objects, not
        /// instantiated LobbyObjects.
        /// </summary>
        public System.Action<List<Lobby>>                   onLobbyListReception;
        /// <summary>
        /// Fires from HandleSendLobbyData once the new lobby checks as valid, before its player
        /// entries are added.
        /// </summary>
        public System.Action                                onLobbyJoined;
        /// <summary>
        /// Fires from RemoveLobby while the old LobbyObject still exists.
        /// </summary>
        public System.Action                                onLobbyLeft;
        /// <summary>
        /// Arguments are sender ID, nickname, message and time. HandleAlert also uses this event to
        /// post server alerts.
        /// </summary>
        public System.Action<int, string, string, System.DateTime>     onChatRecieved;
        public System.Action<string, string, string>        onErrorReception;
        public System.Action<string, string, string>        onSuccessReception;
        public System.Action<string, string>                onAlertReception;
        /// <summary>
        /// Given the latency value from a Ping packet, unless that value is -1.
        /// </summary>
        public System.Action<int>                           onPingUpdate;
        /// <summary>
        /// Given the local player's colour and colour index, from lobby data and from team colour
        /// updates.
        /// </summary>
        public System.Action<Color, int>                    onTeamColourChange;
        public System.Action                                onGameStart;
        /// <summary>
        /// Raised with the damage amount when a broadcast hit's sender is the local client's own
        /// entity.
        /// </summary>
        public  System.Action<float>                        onPlayerHit;        
        //Server addresses
        // The setting SERVER_ADDRESS, when set, is the only address tried.
        private static string[] SERVER_ADDRESSES = System.Environment.GetEnvironmentVariable("SERVER_ADDRESS") is string address && address != "" ? new[] { address } : new string[] { "203.0.113.10", "203.0.113.11", "127.0.0.1"};
        /// <summary>
        /// Single live instance, set in Awake and returned by GetInstance.
        /// </summary>
        private static NetworkClient Instance = null;
        [Header("Network Client")]
        [SerializeField] private GameObject lobbyPrefab;
        [Space]
        [SerializeField] private PopupUIManager successManager;
        [SerializeField] private PopupUIManager errorManager;

        /// <summary>
        /// Keeps one instance: a second NetworkClient destroys its own GameObject and returns
        /// before touching Instance.
        /// </summary>
        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Lets Update, and so event polling, keep running while the application window is not
            // focused.
            Application.runInBackground = true;
        }

        /// <summary>
        /// Starts in DISCONNECTED without creating the NetManager, so nothing is polled until
        /// Connect is called.
        /// </summary>
        private void Start()
        {
            dataWriter = new NetDataWriter();
            ChangeState(ClientState.DISCONNECTED);

            id          = -1;
            lobby       = new();

            isConnecting = false;
            ipIndex = 0;

            // Subscription happens only if Settings_Manager.instance already exists when Start
            // runs.
            Subscribe();
        }

        /// <summary>
        /// The state check also covers the period before Connect and after Disconnect, when net is
        /// null.
        /// </summary>
        private void Update()
        {
            // OnPeerDisconnected sets DISCONNECTED but then calls TryNextServer, which sets
            // TRYING, so polling continues through reconnect attempts.
            if (state != ClientState.DISCONNECTED)
                net.PollEvents();
        }

        /// <summary>
        /// Normal progression is DISCONNECTED, TRYING, CONNECTED, IN_LOBBY, IN_GAME. Leaving a
        /// lobby returns to CONNECTED, and any peer disconnect returns to DISCONNECTED.
        /// </summary>
        public enum ClientState
        {
            DISCONNECTED,
            TRYING,
            CONNECTED,
            IN_LOBBY,
            IN_GAME,
        }

        /// <summary>
        /// Returns null until some instance's Awake has run.
        /// </summary>
        public static NetworkClient GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Each call builds a new NetManager and then starts the first attempt through
        /// TryNextServer.
        /// </summary>
        public void Connect()
        {
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, "Starting connection...");
            // With AutoRecycle the packet reader is recycled after OnNetworkReceive returns, so
            // handlers must read everything they need during that call.
            net = new NetManager(this)
            {
                AutoRecycle = true
            };

            net.Start();
            TryNextServer();
        }

        /// <summary>
        /// Closes the peer and stops the manager. Setting net to null together with DISCONNECTED
        /// keeps Update from polling it.
        /// </summary>
        public void Disconnect()
        {
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, "Disconnecting from server.");
            net.DisconnectAll();
            net.Stop();
            net = null;
            // A pending attempt is dropped with net, and its disconnect event is never polled.
            isConnecting = false;
            ChangeState(ClientState.DISCONNECTED);
        }
        
        /// <summary>
        /// The isConnecting flag allows only one pending attempt. OnPeerConnected and
        /// OnPeerDisconnected clear it, and then the next call can connect.
        /// </summary>
        private void TryNextServer()
        {
            if (!isConnecting)
            {
                ChangeState(ClientState.TRYING);
                isConnecting = true;
                // The port is fixed at SERVER_PORT and the connection key is an empty string.
                net.Connect(SERVER_ADDRESSES[ipIndex], SERVER_PORT, "");
                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, "Trying connect to '{0}'...", SERVER_ADDRESSES[ipIndex]);
            }
        }

        /// <summary>
        /// Forwards later sensitivity changes to the server through SendPlayerSettings. The first
        /// value is sent from HandleWelcomePlayer.
        /// </summary>
        private void Subscribe()
        {
            if (Settings_Manager.instance != null)
            {
                // Mouse sensitivity.
                Settings_Manager.instance.OnSensiChanged += SendPlayerSettings;
            }
        }

        //SEND/RECEIVE PACKETS

        // PUBLIC

        public void SendPacketToServer(NetDataWriter _writer, DeliveryMethod _method)
        {
            // Sends the caller's writer as is, under the same state and peer checks as SendPacket.
            SendPacket(_writer, _method);
        }

        // PRIVATE

        private void ChangeState(ClientState _newState)
        {
            state = _newState;
            onStateChange?.Invoke(_newState);
        }

        /// <summary>
        /// Packets are dropped without notice while DISCONNECTED or before any peer has connected.
        /// </summary>
        public void SendPacket(NetDataWriter _writer, DeliveryMethod _method)
        {
            if (state != ClientState.DISCONNECTED && server != null)
                server.Send(_writer, _method);
        }

        /// <summary>
        /// Records the server peer and ends the pending attempt, so a later TryNextServer can start
        /// a new one.
        /// </summary>
        public void OnPeerConnected(NetPeer _peer)
        {
            server = _peer;
            isConnecting = false;

            ChangeState(ClientState.CONNECTED);
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, "Connected to server : [{0}:{1}].", _peer.Address, _peer.Port);
        }

        /// <summary>
        /// The first byte of every server packet selects the handler. Each handler then reads the
        /// remaining fields in the exact order the server wrote them.
        /// </summary>
        public void OnNetworkReceive(NetPeer _peer, NetPacketReader _reader, byte _channelNumber, DeliveryMethod _method)
        {
            switch ((ServerPacketType)_reader.GetByte())
            {
                case ServerPacketType.WelcomePlayer:            HandleWelcomePlayer(_peer, _reader);        break;
                case ServerPacketType.SendLobbiesList:          HandleSendLobbyList(_peer, _reader);        break;
                case ServerPacketType.PlayerJoinedLobby:        HandlePlayerJoinedLobby(_peer, _reader);    break;
                case ServerPacketType.SendLobbyData:            HandleSendLobbyData(_peer, _reader);        break;
                case ServerPacketType.PlayerLeftLobby:          HandlePlayerLeftLobby(_peer, _reader);      break;
                case ServerPacketType.LobbyCaptainChanged:      HandleLobbyCaptainChanged(_peer, _reader);  break;
                case ServerPacketType.InitiateGame:             HandleStartGame(_peer, _reader);            break;
                case ServerPacketType.UpdateColourPicker:       HandleUpdateColourPicker(_peer, _reader);   break;
                case ServerPacketType.SetPlayersColour:         HandleTeamColourChange(_peer, _reader);     break;
                case ServerPacketType.SendInGameSnapshot:       HandleInGameSnapshot(_peer, _reader);       break;
                case ServerPacketType.BroadcastShot:            HandleBroadcastShot(_peer, _reader);        break;
                case ServerPacketType.BroadcastHit:             HandleBroadcastHit(_peer, _reader);         break;
                case ServerPacketType.BroadcastKill:            HandleBroadcastKill(_peer, _reader);        break;
                case ServerPacketType.UpdateStat:               HandleUpdateStat(_peer, _reader);           break;
                case ServerPacketType.UpdateXP:                 HandleUpdateXP(_peer, _reader);             break;
                case ServerPacketType.SendEnemiesSnapshot:      HandleEnemiesSnapshot(_peer, _reader);      break;
                case ServerPacketType.ChatSent:                 HandleChatSent(_peer, _reader);             break;
                case ServerPacketType.Error:                    HandleError(_peer, _reader);                break;
                case ServerPacketType.Success:                  HandleSuccess(_peer, _reader);              break;
                case ServerPacketType.Alert:                    HandleAlert(_peer, _reader);                break;
                case ServerPacketType.Ping:                     HandlePing(_peer, _reader);                 break;
                case ServerPacketType.BroadcastLoot:            HandleLoot(_peer, _reader);                 break;
                default:
                    // Unknown packet types are logged and the rest of the packet is left unread.
                    Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, "Wesh ?");
                    break;
            }
        }

        /// <summary>
        /// Failover step, for example with three addresses: a drop at index 2 gives (2 + 1) % 3 =
        /// 0, so attempts cycle through the addresses. With only one address, the index stays 0.
        /// </summary>
        public void OnPeerDisconnected(NetPeer _peer, DisconnectInfo _info)
        {
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, "Disconnected from server (reason: {0}).", _info.Reason.ToString());
            ChangeState(ClientState.DISCONNECTED);
            // Cleared before TryNextServer, so the retry is not blocked by the failed attempt.
            isConnecting = false;
            ipIndex = (ipIndex + 1) % SERVER_ADDRESSES.Length;
            TryNextServer();
        }

        // UNNECESSARY

        public void OnNetworkReceiveUnconnected(IPEndPoint _remoteEndPoint, NetPacketReader _reader, UnconnectedMessageType _type) { }
        /// <summary>
        /// Left empty: nothing here accepts or rejects incoming requests.
        /// </summary>
        public void OnConnectionRequest(ConnectionRequest _request) { }
        public void OnNetworkError(IPEndPoint _endPoint, SocketError _socketError) { }
        /// <summary>
        /// Latency shown to listeners comes instead from the server's Ping packets handled in
        /// HandlePing.
        /// </summary>
        public void OnNetworkLatencyUpdate(NetPeer _peer, int _latency) { }

        //UNPACK PACKETS
        private void HandleWelcomePlayer(NetPeer _peer, NetPacketReader _reader)
        {
            // Stores the assigned client ID, then sends the stored mouse sensitivity. Unity's
            // PlayerPrefs.GetFloat returns 0 when the key has never been set.
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.WelcomePlayer, _reader);
            id = _reader.GetInt();
            SendPlayerSettings(PlayerPrefs.GetFloat("mouse_sensitivity"));
        }

        /// <summary>
        /// Wire layout is a lobby count, then for each lobby: string id, string name, int captain,
        /// uint capacity, uint player count, and that many int player IDs.
        /// </summary>
        private void HandleSendLobbyList(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.SendLobbiesList, _reader);
            List<Lobby> lobbies = new List<Lobby>();
            int            lobbyAmount  = _reader.GetInt();
            for (int i = 0; i < lobbyAmount; ++i)
            {
                string          id                  = _reader.GetString();
                string          name                = _reader.GetString();
                int             captainID           = _reader.GetInt();
                uint            capacity            = _reader.GetUInt();
                uint            count               = _reader.GetUInt();

                // Colour tables are not part of the list packet, so each Lobby gets an empty
                // dictionary.
                Lobby lobby = new Lobby(id, name, captainID, capacity , new Dictionary<int, System.Tuple<Color, string>>());

                for (int j = 0; j < count; ++j)
                {
                    int     player          = _reader.GetInt();
                    // Only IDs are sent here, so every member gets the placeholder nickname.
                    lobby.AddPlayer(new Player(player, "UNKNOWN_PLAYER"), false);
                }

                lobbies.Add(lobby);
            }

            onLobbyListReception?.Invoke(lobbies);
        }

        /// <summary>
        /// All fields are read before the check. The player is added only when both IDs are valid,
        /// the player is not the local client, and the lobby ID matches the current LobbyObject.
        /// </summary>
        private void HandlePlayerJoinedLobby(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.PlayerJoinedLobby, _reader);
            string lobbyID = _reader.GetString();
            int playerID = _reader.GetInt();
            string nickname = _reader.GetString();
            int colourIndex = _reader.GetInt();
            float r = _reader.GetFloat();
            float g = _reader.GetFloat();
            float b = _reader.GetFloat();

            if (ID.CheckID(lobbyID) && ID.CheckID(playerID) && playerID != id && lobby.TryGet(out LobbyObject lobbyObject) && lobbyObject.GetData().GetID() == lobbyID)
            {
                Player player = new Player(playerID, nickname);
                player.SetColour(new Color(r, g, b));
                player.SetColourIndex(colourIndex);
                lobbyObject.AddPlayer(player, false);
            }
        }

        /// <summary>
        /// Layout: id, name, captain, player count, capacity, colour count, picker mask, then the
        /// colour entries (r, g, b, role name), then the player entries (id, nickname, colour
        /// index). Note that the player count comes before the capacity.
        /// </summary>
        private void HandleSendLobbyData(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.SendLobbyData, _reader);
            string          id      = _reader.GetString();
            if (ID.CheckID(id) == false)
                return;
            string          name    = _reader.GetString();
            int             captain = _reader.GetInt();
            int             count   = _reader.GetInt();
            uint            cap     = _reader.GetUInt();
            int             len     = _reader.GetInt();
            ushort          mask = _reader.GetUShort();
            Dictionary<int, System.Tuple<Color, string>> colours = new Dictionary<int, System.Tuple<Color, string>>();
            for (int i = 0; i < len; ++i)
            {
                float colR = _reader.GetFloat(); 
                float colG = _reader.GetFloat();
                float colB = _reader.GetFloat();
                string roleName = _reader.GetString();
                // Colours are keyed by their position 0 to len-1, and colour indexes in the player
                // entries refer to these keys.
                colours.Add(i, new System.Tuple<Color, string>(new Color(colR, colG, colB), roleName));
            }
            
            // CreateLobby replaces any current lobby, so onLobbyLeft fires for the old one before
            // this one is validated.
            CreateLobby(id, name, captain, cap, colours);
            
            if (lobby.TryGet(out LobbyObject lobbyObject) && lobbyObject.GetData().GetID() == id)
            {
                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, "Lobby valid. ({0} players)", count);
                lobbyObject.GetData().UpdateMask(mask);
                onLobbyJoined?.Invoke();

                // Player entries are read only inside this branch. If the lobby did not validate,
                // they stay unread.
                for (int i = 0; i < count; ++i)
                {
                    int     player_id   = _reader.GetInt();
                    string  nickname    = _reader.GetString();
                    int     colourIndex = _reader.GetInt();
                    lobbyObject.GetData().UpdateMask(mask);
                    Player player       = new Player(player_id, nickname);
                    lobbyObject.AddPlayer(player, false);

                    // The state moves to IN_LOBBY only when the local client's own entry appears
                    // in the list.
                    if (player_id == this.id)
                    {
                        // The local player's entry carries -1 when no colour was left: white, as the
                        // server's lobby gives a player without a colour.
                        Color colour = colourIndex != -1 ? colours[colourIndex].Item1 : Color.white;
                        player.SetColour(colour);
                        player.SetColourIndex(colourIndex);

                        onTeamColourChange?.Invoke(colour, colourIndex);
                        ChangeState(ClientState.IN_LOBBY);
                        Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, "State changed.");
                    }
                    else if (colourIndex != -1)
                    {
                        player.SetColour(colours[colourIndex].Item1);
                        player.SetColourIndex(colourIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Valid IDs are routed by whether the player is the local client. The literal lobby ID
        /// "-1" is instead treated as the local client leaving, whatever the player ID.
        /// </summary>
        private void HandlePlayerLeftLobby(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.PlayerLeftLobby, _reader);
            string  lobbyID  = _reader.GetString();
            int     playerID = _reader.GetInt();

            if (ID.CheckID(lobbyID) && ID.CheckID(playerID))
            {
                if (playerID != id)
                {
                    OtherLeftLobby(lobbyID, playerID);
                }
                else
                {
                    ClientLeftLobby(lobbyID);
                }
            }
            else if (lobbyID == "-1")
            {
                ClientLeftLobby("-1");
            }
        }

        /// <summary>
        /// A removal only applies to a lobby whose ID matches; mismatches and a missing lobby are
        /// only logged.
        /// </summary>
        private void OtherLeftLobby(string _lobbyID, int _playerID)
        {
            if (lobby.TryGet(out LobbyObject lobbyObject))
            {
                if (lobbyObject.GetData().GetID() == _lobbyID)
                {
                    lobbyObject.RemovePlayer(_playerID);
                }
                else
                {
                    Debug.Log("Wrong Lobby " + lobbyObject.GetData().GetID() + " != " + _lobbyID);
                }
            }
            else
            {
                Debug.Log("Lobby invalid");
            }
        }

        /// <summary>
        /// Tears the lobby down and returns to CONNECTED when the ID matches, or always for "-1".
        /// Nothing happens if no lobby is held.
        /// </summary>
        private void ClientLeftLobby(string _lobbyID)
        {
            if (lobby.IsValid())
            {
                if (lobby.Get().GetData().GetID() == _lobbyID || _lobbyID == "-1")
                {
                    RemoveLobby();
                    ChangeState(ClientState.CONNECTED);
                }
            }
        }

        /// <summary>
        /// The captain change applies only to the current lobby, compared by ID.
        /// </summary>
        private void HandleLobbyCaptainChanged(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.LobbyCaptainChanged, _reader);
            string  lobbyID     = _reader.GetString();
            int     captainID   = _reader.GetInt();

            if (lobby.TryGet(out LobbyObject lobbyObject) && lobbyID == lobbyObject.GetID())
            {
                lobbyObject.GetData().SetCaptainID(captainID);
            }
        }

        /// <summary>
        /// Layout: lobby id, seed, player count, zone level, then per player: id, team, position
        /// x/y/z and rotation w/x/y/z.
        /// </summary>
        private void HandleStartGame(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.InitiateGame, _reader);
            string lobbyID = _reader.GetString();
            
            // The rest of the packet is read only when the ID names the current lobby.
            if (lobby.TryGet(out LobbyObject lobbyObject) && ID.CheckID(lobbyID) && lobbyID == lobbyObject.GetID())
            {
                System.Collections.Generic.Dictionary<int, System.Tuple<int, Vector3, Quaternion>> players = new();
                int seed            = _reader.GetInt();
                int len             = _reader.GetInt();
                int zoneLevel       = _reader.GetInt();
                for (int i = 0; i < len; ++i)
                {
                    int playerID    = _reader.GetInt();
                    int team        = _reader.GetInt();
                    float posX      = _reader.GetFloat();
                    float posY      = _reader.GetFloat();
                    float posZ      = _reader.GetFloat();
                    float rotW      = _reader.GetFloat();
                    float rotX      = _reader.GetFloat();
                    float rotY      = _reader.GetFloat();
                    float rotZ      = _reader.GetFloat(); 
                    // The wire order is w, x, y, z, while Unity's Quaternion constructor takes (x,
                    // y, z, w), hence the reordering. A duplicate player ID would make
                    // Dictionary.Add throw.
                    players.Add(playerID, new System.Tuple<int, Vector3, Quaternion>(team, new Vector3(posX, posY, posZ), new Quaternion(rotX, rotY, rotZ, rotW)));
                }
                
                // The game is set up before the state switches to IN_GAME and listeners are told.
                // SendReady then reports to the server.
                lobbyObject.StartGame(seed, len, zoneLevel, players, id);
                ChangeState(ClientState.IN_GAME);
                onGameStart?.Invoke();
                SendReady();
            }
        }

        /// <summary>
        /// Only the lobby's picker mask changes. Packets for another lobby, or arriving with no
        /// lobby, are ignored.
        /// </summary>
        private void HandleUpdateColourPicker(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.LOW, CLIENT_TAG, ServerPacketType.UpdateColourPicker, _reader);
            string lobbyID = _reader.GetString();
            ushort mask = _reader.GetUShort();

            if (lobby.TryGet(out LobbyObject lobbyObject) && ID.CheckID(lobbyID) && lobbyID == lobbyObject.GetID())
            {
                lobbyObject.GetData().UpdateMask(mask);
            }
        }

        private void HandleLoot(NetPeer _peer, NetPacketReader _reader)
        {
            // The reader is passed on unparsed, together with the current lobby object, to the
            // loot system.
            LootManager.Instance.ReceiveLootEvent(_reader, lobby.Get());
        }

        /// <summary>
        /// Layout: entry count, then per entry: player id, colour index, r, g, b.
        /// </summary>
        private void HandleTeamColourChange(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.SetPlayersColour, _reader);
            int len = _reader.GetInt();
            for (int i = 0; i < len; ++i)
            {
                int playerID        = _reader.GetInt();
                int colourIndex     = _reader.GetInt();
                float r             = _reader.GetFloat();
                float g             = _reader.GetFloat();
                float b             = _reader.GetFloat();
                Color colour        = new Color(r, g, b);
                // The whole entry is read before it is skipped, so later entries stay aligned.
                if (ID.CheckID(playerID) == false || lobby.TryGet(out LobbyObject lobbyObject) == false)
                    continue;
                // The local player is looked up by ID without a membership check, and listeners
                // are also told of the new colour.
                if (playerID == id)
                {
                    lobbyObject.GetData().GetPlayer(id).SetColourIndex(colourIndex);
                    lobbyObject.GetData().GetPlayer(id).SetColour(colour);

                    onTeamColourChange?.Invoke(colour, colourIndex);
                }
                else if (lobbyObject.GetData().ContainsPlayer(playerID))
                {
                    lobbyObject.GetData().GetPlayer(playerID).SetColourIndex(colourIndex);
                    lobbyObject.GetData().GetPlayer(playerID).SetColour(colour);
                }
            }
        }

        /// <summary>
        /// Each entry has id, position, velocity, two view floats, movement state as an int, and a
        /// time. All are read before the lobby check so the following entries stay aligned.
        /// </summary>
        private void HandleInGameSnapshot(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.LOW, CLIENT_TAG, ServerPacketType.SendInGameSnapshot, _reader);
            int count = _reader.GetInt();
            for (int i = 0; i < count; ++i)
            {
                int playerID        = _reader.GetInt();
                float posX          = _reader.GetFloat();
                float posY          = _reader.GetFloat();
                float posZ          = _reader.GetFloat();
                float velX          = _reader.GetFloat();
                float velY          = _reader.GetFloat();
                float velZ          = _reader.GetFloat();
                float viewX         = _reader.GetFloat();
                float viewY         = _reader.GetFloat();
                // The int is cast straight to the movement enum without a range check.
                Player_Movement.playerState state  = (Player_Movement.playerState)_reader.GetInt();
                int time            = _reader.GetInt();
                if (lobby.TryGet(out LobbyObject lobbyObject))
                {
                    lobbyObject.UpdatePlayerMovements(playerID, new Vector3(posX, posY, posZ), new Vector3(velX, velY, velZ), new Vector2(viewX, viewY), state, time, id);
                }
            }
        }

        /// <summary>
        /// Layout: sender id, shot origin, direction and end point, as three floats each. The shot
        /// is applied only if a lobby is held.
        /// </summary>
        private void HandleBroadcastShot(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.BroadcastShot, _reader);
            int     senderID    = _reader.GetInt();
            float   posX        = _reader.GetFloat();
            float   posY        = _reader.GetFloat();
            float   posZ        = _reader.GetFloat();
            float   dirX        = _reader.GetFloat();
            float   dirY        = _reader.GetFloat();
            float   dirZ        = _reader.GetFloat();
            float   endX        = _reader.GetFloat();
            float   endY        = _reader.GetFloat();
            float   endZ        = _reader.GetFloat();

            if (lobby.TryGet(out LobbyObject lobbyObject))
            {
                lobbyObject.UpdateShot(senderID, new Vector3(posX, posY, posZ), new Vector3(dirX, dirY, dirZ), new Vector3(endX, endY, endZ), id);
            }
        }

        /// <summary>
        /// Layout: sender id, hit id, damage, remaining health and hit point. The lobby applies the
        /// hit first, and then the local stat updates run.
        /// </summary>
        private void HandleBroadcastHit(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.BroadcastHit, _reader);
            int     senderID        = _reader.GetInt();
            int     hitID           = _reader.GetInt();
            float   hitDamage       = _reader.GetFloat();
            float   hitRemainHealth = _reader.GetFloat();
            float   hitX            = _reader.GetFloat();
            float   hitY            = _reader.GetFloat();
            float   hitZ            = _reader.GetFloat();

            if (lobby.TryGet(out LobbyObject lobbyObject))
            {
                lobbyObject.UpdateHit(senderID, hitID, hitDamage, hitRemainHealth, new Vector3(hitX, hitY, hitZ));

                // Both checks are needed: the sender must be a known entity, and its object must
                // be the client's own, so only hits dealt by the local player count.
                if (lobbyObject.GetEntities().ContainsKey(senderID) && 
                    lobbyObject.GetClientObject() == lobbyObject.GetEntities()[senderID].Item1)
                {
                    onPlayerHit?.Invoke(hitDamage);
                    // A remaining health of 0 or less counts as a kill. Player targets count
                    // toward KILLS, the three enemy types count toward PUPPET, and any other
                    // entity type is not counted.
                    if (hitRemainHealth <= 0f)
                    {
                        switch (ID.GetEntityType(hitID))
                        {
                            case ID.EntityType.Player:
                                Debug.Log("YOU KILLED ANOTHER PLAYER TELRATIX");
                                Player_Perf_Tracker.UpdatePerf(1, Player_Perf_Tracker.Perf.KILLS);
                                break;
                            case ID.EntityType.Ennemy1:
                            case ID.EntityType.Ennemy2:
                            case ID.EntityType.Ennemy3:
                                Debug.Log("YOU KILLED AN ENEMY TELRATIX");
                                Player_Perf_Tracker.UpdatePerf(1, Player_Perf_Tracker.Perf.PUPPET);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Layout: sender id, target id and an int result type, passed with the local ID to the
        /// lobby.
        /// </summary>
        private void HandleBroadcastKill(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.BroadcastKill, _reader);
            int senderID = _reader.GetInt();
            int targetID = _reader.GetInt();
            int resType = _reader.GetInt();

            if (lobby.TryGet(out LobbyObject lobbyObject))
            {
                lobbyObject.UpdateKill(senderID, targetID, resType, id);
            }
        }

        /// <summary>
        /// Layout: player id, stat type, value and modifier type. The two enums are cast straight
        /// from ints.
        /// </summary>
        private void HandleUpdateStat(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.UpdateStat, _reader);
            int playerID = _reader.GetInt();
            StatType statType = (StatType)_reader.GetInt();
            float statVal = _reader.GetFloat();
            ModifierType modType = (ModifierType)_reader.GetInt();

            if (lobby.TryGet(out LobbyObject lobbyObject))
            {
                lobbyObject.UpdatePlayerStat(playerID, new StatModifier(statType, statVal, modType), id);
            }
        }

        /// <summary>
        /// The XP value is passed with the local ID to the lobby.
        /// </summary>
        private void HandleUpdateXP(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.UpdateXP, _reader);
            int playerID = _reader.GetInt();
            float xp = _reader.GetFloat();

            if (lobby.TryGet(out LobbyObject lobbyObject))
            {
                lobbyObject.UpdatePlayerXP(playerID, xp, id);
            }
        }

        /// <summary>
        /// The enemy layout is read entirely by LobbyObject.UpdateEnemies. Without a lobby, the
        /// packet is left unread.
        /// </summary>
        private void HandleEnemiesSnapshot(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.LOW, CLIENT_TAG, ServerPacketType.SendEnemiesSnapshot, _reader);
            if (lobby.TryGet(out LobbyObject lobbyObject))
            {
                lobbyObject.UpdateEnemies(_reader);
            }
        }

        /// <summary>
        /// Only the sender and lobby ID are read before filtering. The nickname, message and
        /// timestamp are read only for a matching lobby whose members include the sender, or when
        /// the sender is the local client.
        /// </summary>
        private void HandleChatSent(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.ChatSent, _reader);
            int     playerID    = _reader.GetInt();
            string  lobbyID     = _reader.GetString();
            
            if (ID.CheckID(lobbyID) && 
                lobby.TryGet(out LobbyObject lobbyObject) && 
                lobbyObject.GetID() == lobbyID &&
                (lobbyObject.GetData().ContainsPlayer(playerID) || playerID == id))
            {
                string nickname     = _reader.GetString();
                string message      = _reader.GetString();
                long dateTimeBin    = _reader.GetLong();
                // The timestamp is a DateTime.ToBinary value, the same encoding SendChat writes,
                // so FromBinary restores it.
                onChatRecieved?.Invoke(playerID, nickname, message, System.DateTime.FromBinary(dateTimeBin));
            }
        }

        /// <summary>
        /// Layout is three strings: identifier, title and message. The popup appears only while the
        /// error manager's GameObject is active; otherwise the message is dropped.
        /// </summary>
        private void HandleError(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.Error, _reader);
            string identifier   = _reader.GetString();
            string title        = _reader.GetString();
            string msg          = _reader.GetString();

            if (errorManager.gameObject.activeSelf == true)
                errorManager.ShowMessage(title, msg);
        }

        /// <summary>
        /// Same layout and rule as HandleError, shown through the success popup manager.
        /// </summary>
        private void HandleSuccess(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.Success, _reader);
            string identifier   = _reader.GetString();
            string title        = _reader.GetString();
            string msg          = _reader.GetString();

            if (successManager.gameObject.activeSelf == true)
                successManager.ShowMessage(title, msg);
        }

        /// <summary>
        /// Listeners get the identifier and title. The message is also posted to chat as "SERVER"
        /// with sender ID -67 and the local UTC time.
        /// </summary>
        private void HandleAlert(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ServerPacketType.Alert, _reader);
            string identifier = _reader.GetString();
            string title = _reader.GetString();
            string msg = _reader.GetString();

            onAlertReception?.Invoke(identifier, title);
            onChatRecieved?.Invoke(-67, "SERVER", msg, System.DateTime.UtcNow);
        }

        /// <summary>
        /// The ping ID is always sent back, even when the value is -1 and listeners are not told.
        /// </summary>
        private void HandlePing(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.LOW, CLIENT_TAG, ServerPacketType.Ping, _reader);
            byte pingID = _reader.GetByte();
            int value = _reader.GetInt();
            if (value != -1)
            {
                onPingUpdate?.Invoke(value);
            }
            SendPing(pingID);
        }

        //SENDING PACKETS

        // INITIALISATION

        public void SendPlayerSettings(float _sensitivity)
        {
            dataWriter.Reset();
            dataWriter.Put((byte)ClientPacketType.SendSettings);
            dataWriter.Put(_sensitivity); //mouse_sensitivity
            SendPacket(dataWriter, DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ClientPacketType.SendSettings, dataWriter);
        }

        /// <summary>
        /// Sends the nickname currently stored by SetNickname.
        /// </summary>
        public void SendIntroduce()
        {
            dataWriter.Reset();
            dataWriter.Put((byte)ClientPacketType.Introduce);
            dataWriter.Put(nickname);
            SendPacket(dataWriter, DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ClientPacketType.Introduce, dataWriter);
        }

        /// <summary>
        /// The server's reply arrives as a SendLobbiesList packet.
        /// </summary>
        public void SendRequestLobbyList()
        {
            dataWriter.Reset();
            dataWriter.Put((byte)ClientPacketType.RequestLobbiesList);
            SendPacket(dataWriter, DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.MEDIUM, CLIENT_TAG, ClientPacketType.RequestLobbiesList, dataWriter);
        }

        /// <summary>
        /// Called only from HandleStartGame, after the game has been set up locally.
        /// </summary>
        private void SendReady()
        {
            dataWriter.Reset();
            dataWriter.Put((byte)ClientPacketType.SendReady);
            SendPacket(dataWriter, DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ClientPacketType.SendReady, dataWriter);
        }

        // MOVEMENT

        public void SendInputs(InputsData _inputs)
        {
            dataWriter.Reset();
            dataWriter.Put((byte)ClientPacketType.SendInGameInputs);
            dataWriter.Put(_inputs.x); //x
            dataWriter.Put(_inputs.z); //z
            dataWriter.Put(_inputs.hasJump); //hasJump
            dataWriter.Put(_inputs.isJumping); //jumping
            dataWriter.Put(_inputs.isGrounded); //isGrounded
            dataWriter.Put(_inputs.hasDash); //hasDash
            dataWriter.Put(_inputs.isDashing); //Dashing
            dataWriter.Put(_inputs.hasRun); //Running
            dataWriter.Put(_inputs.isRunning);
            dataWriter.Put(_inputs.hasCrouch); //hasCrouch
            dataWriter.Put(_inputs.isCrouching); //Crouching
            dataWriter.Put(_inputs.xView); //xView
            dataWriter.Put(_inputs.yView); //yView
            dataWriter.Put(_inputs.yaw); //Camera Yaw
            dataWriter.Put(_inputs.pitch); //Camera Pitch
            dataWriter.Put(_inputs.time); //Time
            dataWriter.Put(_inputs.deltaTime); //Delta Time
            dataWriter.Put(_inputs.bufferIndex); //bufferindex
            SendPacket(dataWriter, DeliveryMethod.Unreliable);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.LOW, CLIENT_TAG, ClientPacketType.SendInGameInputs, dataWriter);
        }

        // COMBAT

        public void SendShoot(Vector3 _pos, Vector3 _dir, int _hitID)
        {
            dataWriter.Reset();
            dataWriter.Put((byte)ClientPacketType.SendShoot);
            dataWriter.Put(_pos.x);
            dataWriter.Put(_pos.y);
            dataWriter.Put(_pos.z);
            dataWriter.Put(_dir.x);
            dataWriter.Put(_dir.y);
            dataWriter.Put(_dir.z);
            SendPacket(dataWriter, DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.LOW, CLIENT_TAG, ClientPacketType.SendShoot, dataWriter);
        }
        // CHAT

        public void SendChat(string _msg)
        {
            dataWriter.Reset();
            dataWriter.Put((byte)ClientPacketType.SendChat);
            dataWriter.Put(_msg);
            dataWriter.Put(System.DateTime.UtcNow.ToBinary());
            SendPacket(dataWriter, DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ClientPacketType.SendChat, dataWriter);
        }

        //ZONES

        public void SendZoneDamages(float _amount)
        {
            dataWriter.Reset();
            dataWriter.Put((byte)ClientPacketType.GetZoneDamages); //PacketType
            dataWriter.Put(_amount); //amount
            SendPacket(dataWriter, DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, ClientPacketType.GetZoneDamages, dataWriter);
        }

        //PINGING

        private void SendPing(byte _pingID)
        {
            dataWriter.Reset();
            dataWriter.Put((byte)ClientPacketType.Ping);
            dataWriter.Put(_pingID);
            SendPacket(dataWriter, DeliveryMethod.Unreliable);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.LOW, CLIENT_TAG, ClientPacketType.Ping, dataWriter);
        }

        // CLIENT GETTERS AND SETTERS

        public int GetID()
        {
            return id;
        }

        /// <summary>
        /// Also saves the nickname under the PlayerPrefs key "Player_Nickname". The field itself is
        /// reset each run.
        /// </summary>
        public void SetNickname(string _nickname)
        {
            nickname = _nickname;
            PlayerPrefs.SetString("Player_Nickname", _nickname);
        }

        public string GetNickname()
        {
            return nickname;
        }

        /// <summary>
        /// Returns the wrapper itself, so callers see later Set and Invalidate calls, not a copy of
        /// the current lobby.
        /// </summary>
        public Validator<LobbyObject> GetLobby()
        {
            return lobby;
        }

        // LOBBY FUNCTIONS

        private void CreateLobby(string _id, string _name, int _captainID, uint _capacity, Dictionary<int, System.Tuple<Color, string>> _colours)
        {
            RemoveLobby();
            lobby.Set(Instantiate(lobbyPrefab).GetComponent<LobbyObject>());
            lobby.Get().SetData(_id, _name, _captainID, _capacity ,_colours);
            lobby.Validate();
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, CLIENT_TAG, "Lobby created. (id={0}, name={1}, captain={2}, capacity={3}, colours={4})", _id, _name, _captainID, _capacity, _colours.Count);
        }

        /// <summary>
        /// Listeners are told before Destroy, which Unity defers to the end of the frame.
        /// Invalidate then makes every later TryGet fail.
        /// </summary>
        private void RemoveLobby()
        {
            if (lobby.TryGet(out LobbyObject lobbyObject))
            {
                onLobbyLeft?.Invoke();

                Destroy(lobbyObject.gameObject);
                lobby.Invalidate();
            }
        }

        /// <summary>
        /// Returns the value last set through ChangeState.
        /// </summary>
        public ClientState GetState()
        {
            return state;
        }
    }
}
