/*
 * Runs a LiteNetLib UDP game server inside a Unity scene as one persistent instance. Awake builds
 * all state and opens the port, Update polls network events and uses a frame count to send pings
 * and prune lobbies, and FixedUpdate drives every lobby's in-game update. Each connected NetPeer
 * is wrapped in a NetworkPeer with a sequential player ID, and each incoming packet is routed by
 * its leading ClientPacketType byte. Lobby packets are handled here, while in-game packets are
 * forwarded to the sender's LobbyObject. Lobbies raise a state-change event that feeds a
 * timestamped empty-lobby table, and LobbyGulag destroys lobbies from that table. Peers in the
 * CONNECTED state get a fresh lobbies list whenever lobbies are created, joined, left or removed.
 */
using LiteNetLib;
using LiteNetLib.Utils;
using Loot;
using Online.Shared.Game;
using Online.Shared.Networking;
using Online.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using static Online.Shared.Game.Player;

namespace Online.Server
{
    public class NetworkServer : MonoBehaviour, INetEventListener
    {
        // Network variables
        public const int SERVER_PORT = 7777;
        /// <summary>
        /// Set by the first Awake to run; any later NetworkServer destroys its own GameObject, so
        /// only one server owns the port.
        /// </summary>
        private static NetworkServer instance;
        /// <summary>
        /// Created in Create with this object as the event listener, so LiteNetLib calls the
        /// INetEventListener methods below while PollEvents runs.
        /// </summary>
        private NetManager net;
        private int currentTick;
        /// <summary>
        /// Counts Update calls from zero; NetworkUpdate tests it with modulo to space out pings and
        /// lobby pruning.
        /// </summary>
        private int frameCounter;                                               // Mainly used to send ping periodically
        /// <summary>
        /// Maps each library peer to its wrapper, which holds the player ID, player data and
        /// PeerState. Nearly every handler indexes it directly, so a peer must stay in it until its
        /// disconnect has been fully processed.
        /// </summary>
        private Dictionary<NetPeer, NetworkPeer> peers;

        private const string SERVER_TAG = "SERVER";

        // Server settings
        public const int MAX_PLAYERS = 67;
        /// <summary>
        /// Instantiated once per created lobby; the prefab must carry a LobbyObject component or
        /// HandleCreateLobby fails on the null GetComponent result.
        /// </summary>
        [Header("Server settings")]
        [SerializeField] private GameObject lobbyPrefab;

        // Lobbies
        private Dictionary<string, LobbyObject> lobbies;
        /// <summary>
        /// Lobby IDs come from this counter converted to a string ("0", "1", ...), so the string
        /// "-1" is never a key in lobbies.
        /// </summary>
        private int nextLobbyID;

        // Players
        private int nextPlayerID;

        public Action<Player> onPlayerConnect;

        [Space]
        [SerializeField] private List<Color> colours = new()
        {
            new Color(0.839f,   0.099f,   0.203f),       // Red
            new Color(0.933f,   0.463f,   0.164f),       // Orange
            new Color(0.905f,   0.839f,   0.192f),       // Yellow
            new Color(0.386f,   0.749f,   0.215f),       // Green
            new Color(0.331f,   0.622f,   0.484f),       // Teal
            new Color(0.332f,   0.83f,    0.83f ),       // Cyan
            new Color(0.289f,   0.486f,   0.915f),       // Blue
            new Color(0.06f,    0.083f,   0.858f),       // Navy
            new Color(0.569f,   0.241f,   0.811f),       // Purple
            new Color(1f,       0.24f,    0.701f),       // Magenta
            new Color(0.753f,   0.781f,   0.811f),       // Silver
            new Color(0.831f,   0.686f,   0.215f),       // Gold
        };
        /// <summary>
        /// Paired with colours by index; Create only keeps as many pairs as the shorter list holds.
        /// </summary>
        [SerializeField] private List<string> colourNames = new()
        {
            "Red",
            "Orange",
            "Yellow",
            "Green",
            "Teal",
            "Cyan",
            "Blue",
            "Navy",
            "Purple",
            "Magenta",
            "Silver",
            "Gold",
        };

        /// <summary>
        /// Built once in Create and handed to every new Lobby, keyed by colour index 0..n-1 with
        /// the colour and its display name.
        /// </summary>
        private Dictionary<int , Tuple<Color, string>> coloursData;

        // Initial setup
        private void Awake() {
            // The instance != this check keeps a re-run of Awake on the singleton itself from
            // destroying it.
            if (instance != null && instance != this) {
                Destroy(gameObject);
            } else {
                instance = this;
                // Keeps the server and its open socket alive across scene loads.
                DontDestroyOnLoad(gameObject);
                // Create must run before Run, because Run starts the NetManager that Create
                // constructs.
                Create();
                Run();
                // Lets Update, and so packet polling, keep running while the application window is
                // not focused.
                Application.runInBackground = true;
            }
        }

        // Sort of main of the server
        private void Start() {
            // HandleCreateLobby finds this object by name and uses it as the parent for each
            // lobby. Packets are only polled in Update, which Unity first calls after Start, so
            // the object exists before any CreateLobby packet is handled.
            new GameObject("World");
        }
        private void Update() {
            frameCounter++;
            // All listener callbacks, and therefore every packet handler, run from here on the
            // main thread.
            NetworkUpdate();
        }
        private void FixedUpdate() {
            // Runs at Unity's fixed timestep, so lobby game logic advances at a steady rate
            // whatever the frame rate.
            Tick();
        }

        // Creating and initializing server variables
        private void Create() {
            // With AutoRecycle on, LiteNetLib recycles each packet reader once OnNetworkReceive
            // returns, so handlers must read everything they need before returning.
            net = new(this, null) { AutoRecycle = true };
            currentTick = 0;
            frameCounter = 0;

            peers = new();
            lobbies = new();
            // Must be created here because MarkEmptyLobby and LobbyGulag use it without checking
            // for null.
            emptyLobbies = new();

            nextLobbyID = 0;
            nextPlayerID = 0;

            coloursData = new();
            int max = 0;
            // Example: 12 colours and 10 names give max = 10, so entries 0-9 are created, a
            // warning is logged, and the last two colours are never offered.
            if(colourNames.Count != colours.Count) {
                max = Mathf.Min(colours.Count, colourNames.Count);
                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "/!\\ Colours and names count not matching. Only {0} colours will be available.", max);
            } else {
                max = colours.Count;
            }
            for(int i = 0; i < max; i++) {
                coloursData.Add(i, new(colours[i], colourNames[i]));
            }

            // The true argument is passed to LootManager.CreateInstance; HandleLoot later reaches
            // the manager through LootManager.Instance.
            LootManager.CreateInstance(true);

            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "Server initiated.");
        }

        /// <summary>
        /// Compares names with exact, case-sensitive string equality, so names that differ only in
        /// letter case are both accepted.
        /// </summary>
        private bool IsLobbyNameTaken(string _name) {
            // Test lobbies
            foreach (LobbyObject lo in lobbies.Values) {
                if (lo.GetData().GetName().Equals(_name)) {
                    return true;
                }
            }
            return false;
        }

        public void Run() {
            // Binds the fixed SERVER_PORT; the logged LocalPort is the port the socket actually
            // bound.
            net.Start(SERVER_PORT);

            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "Server started : [port={0}]", net.LocalPort);
        }

        /// <summary>
        /// Needs the peer to still be in peers, so OnPeerDisconnected calls it before removing the
        /// entry. Example: a player whose lobby ID passes the check and whose lobby still exists is
        /// removed and set back to CONNECTED. If that lobby is gone, only the peer is told it left
        /// lobby "-1". A player whose lobby ID fails the check but who is still IN_LOBBY is reset
        /// and told the same.
        /// </summary>
        private void RemovePeerFromLobby(NetPeer _peer) {

            string lobbyID = peers[_peer].GetPlayer().GetLobbyID();
            if(ID.CheckID(lobbyID)) { // Player in a lobby previously
                if(lobbies.ContainsKey(lobbyID)) { // Lobby still exists (shouldn't fail)
                    // If the lobby refuses the removal, the peer keeps its IN_LOBBY state and is
                    // sent nothing.
                    if(lobbies[lobbyID].RemovePlayer(peers[_peer].GetID())) { // Player removed from lobby
                        peers[_peer].SetState(PeerState.CONNECTED);
                        SendPlayerLeftLobby(lobbyID, _peer);
                    } else {
                        Debug.Log("Couldn't remove the player");
                    }
                } else {
                    // Sends "-1" as the lobby ID, which is never a real key, so
                    // SendPlayerLeftLobby skips the lobby broadcast and only tells this peer. The
                    // peer's state is not reset in this branch.
                    SendPlayerLeftLobby("-1", _peer);
                }
            } else if (peers[_peer].GetState() == PeerState.IN_LOBBY) { // Its lobby was deleted with the player in it (a game ended)
                peers[_peer].SetState(PeerState.CONNECTED);
                SendPlayerLeftLobby("-1", _peer);
            }

        }

        // Handling server updates
        public void NetworkUpdate()
        {
            // Dispatches all queued connection, receive and disconnect events to the listener
            // methods before the periodic work below runs.
            net.PollEvents();

            // frameCounter is incremented before this call, so the first ping goes out on frame 50
            // and the first prune runs on frame 100. Frame 100 also sends a ping, since it is a
            // multiple of both.
            if (frameCounter % 50 == 0) {
                SendPing();
            }
            if(frameCounter % 100 == 0) {
                LobbyGulag();
            }
        }

        /// <summary>
        /// Every registered lobby gets InGameUpdate on each fixed step, whatever its state, and
        /// each lobby decides for itself whether it has anything to do.
        /// </summary>
        public void Tick()
        {
            currentTick++;

            foreach (LobbyObject lo in lobbies.Values) {
                lo.InGameUpdate();
            }
        }

        /// <summary>
        /// Players are removed before the GameObject is destroyed. Unity only finishes the Destroy
        /// at the end of the frame, so the caller must still drop the lobby from its own tables.
        /// </summary>
        private void DestroyLobby(LobbyObject _lo) {
            _lo.RemoveAllPlayers();
            Destroy(_lo.gameObject);
        }

        /// <summary>
        /// Maps each lobby marked for deletion to the time its countdown started. LobbyGulag
        /// deletes a lobby once EMPTY_LOBBY_DEADLINE seconds have passed since that time.
        /// </summary>
        private Dictionary<LobbyObject, DateTime> emptyLobbies;

        private const float EMPTY_LOBBY_DEADLINE = 3f;

        // Check which state lobbies are to see if they should be deleted or not
        private void MarkEmptyLobby(string _id, Lobby.LobbyState _state) {
            if (ID.CheckID(_id)) {
                if (lobbies.TryGetValue(_id, out LobbyObject lo)) {
                    if (_state == Lobby.LobbyState.END && !emptyLobbies.ContainsKey(lo)) {      // Lobby ended => set its deadline to a few seconds on creation
                        emptyLobbies.Add(lo, DateTime.UtcNow.AddSeconds(2d));
                        Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "Lobby '{0}' marked empty and the game has ended. Will be deleted in {1}s if no updates.", lo.name, EMPTY_LOBBY_DEADLINE + 2f);
                    } else if (_state == Lobby.LobbyState.EMPTY && !emptyLobbies.ContainsKey(lo)) {      // Lobby is empty => set its deadline to EMPTY_LOBBY_DEADLINE seconds
                        emptyLobbies.Add(lo, DateTime.UtcNow);
                        Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "Lobby '{0}' marked empty. Will be deleted in {1}s if no updates.", lo.name, (int)Math.Round(EMPTY_LOBBY_DEADLINE));
                    } else if(_state != Lobby.LobbyState.EMPTY && emptyLobbies.ContainsKey(lo)) {       // Lobby is no longer empty
                        emptyLobbies.Remove(lo);
                        Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "Lobby '{0}' removed from empty list.", lo.name);
                    }
                }
            }
        }

        // Delete lobbies that are too empty for too long
        private void LobbyGulag() {
            // Skipped when there are no lobbies and nothing is marked, which avoids allocating the
            // list every 100 frames.
            if(lobbies.Count > 0 || emptyLobbies.Count > 0) {
                // Lobbies to delete are gathered here and removed after the loop, because a
                // Dictionary cannot be changed while it is being enumerated.
                List<LobbyObject> foundLobbies = new();
                foreach (KeyValuePair<LobbyObject, DateTime> kvp in emptyLobbies) {
                    if((DateTime.UtcNow-kvp.Value).TotalSeconds >= EMPTY_LOBBY_DEADLINE) { // If a lobby has been empty for too long (more than EMPTY_LOBBY_DEADLINE seconds) => Remove it
                        // Unsubscribed first, so that any state change raised while the lobby is
                        // cleared and destroyed cannot reach MarkEmptyLobby and change
                        // emptyLobbies during this enumeration.
                        kvp.Key.GetData().onLobbyStateChanged -= MarkEmptyLobby;
                        kvp.Key.Clear();
                        DestroyLobby(kvp.Key);
                        foundLobbies.Add(kvp.Key);
                    }
                }
                foreach (LobbyObject foundLobby in foundLobbies) {
                    lobbies.Remove(foundLobby.GetID());
                    emptyLobbies.Remove(foundLobby);
                    Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "Lobby '{0}' removed after being empty for too long.", foundLobby.name);
                }
                if(foundLobbies.Count > 0) {
                    // Only CONNECTED peers are sent the shorter list; if nothing was deleted, no
                    // packet is sent.
                    SendLobbiesListToAll();
                }
                foundLobbies.Clear();
            }
            
        }

        // Server listener methods
        public void OnConnectionRequest(ConnectionRequest _request)
        {
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "Connection request... (Server capacity : {0}/{1})", net.ConnectedPeersCount, MAX_PLAYERS);

            // Uses the live connected count, so a slot frees up as soon as a peer disconnects.
            // Example: with 66 peers connected, the next request is accepted and the log shows
            // 67/67; the one after that is rejected.
            if (net.ConnectedPeersCount >= MAX_PLAYERS) {
                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "\tConnection request rejected (reason: Server is full, {0}/{1})", net.ConnectedPeersCount, MAX_PLAYERS);
                _request.Reject();
            } else {
                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "\tConnection request accepted (Server capacity : {0}/{1})", net.ConnectedPeersCount + 1, MAX_PLAYERS);
                _request.Accept();
            }
        }
        public void OnPeerConnected(NetPeer _peer)
        {
            // IDs start at 0 and rise by one for each connection; a reconnecting client gets a new
            // ID.
            int playerID = nextPlayerID++;
            peers[_peer] = new(playerID, _peer);

            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "Client connected: {0} [id={1}]", _peer.Address, peers[_peer].GetID());

            // Sends the ID and then the lobbies list directly, because SendLobbiesListToAll has
            // not yet reached this peer, which is not CONNECTED until the next line runs.
            SendWelcomePlayer(_peer);

            peers[_peer].SetState(PeerState.CONNECTED);         // AFK => Only Connected
        }
        public void OnNetworkReceive(NetPeer _peer, NetPacketReader _reader, byte _channelNumber, DeliveryMethod _method)
        {
            // Packets from peers without an entry are dropped unread. Type bytes that match no
            // case below are also ignored.
            if (peers.ContainsKey(_peer)) {
                ClientPacketType packetType = (ClientPacketType)_reader.GetByte();
                switch (packetType)
                {
                    case ClientPacketType.SendSettings:         HandlePlayerSettings(_peer, _reader);       break;
                    case ClientPacketType.Introduce:            HandleIntroduce(_peer, _reader);            break;
                    // ---
                    case ClientPacketType.CreateLobby:          HandleCreateLobby(_peer, _reader);          break;
                    case ClientPacketType.JoinLobby:            HandleJoinLobby(_peer, _reader);            break;
                    case ClientPacketType.RequestLobbiesList:   HandleRequestLobbiesList(_peer, _reader);   break;
                    // ---
                    case ClientPacketType.LeaveLobby:           HandleLeaveLobby(_peer, _reader);           break;
                    case ClientPacketType.PromoteCaptain:       HandlePromoteCaptain(_peer, _reader);       break;
                    case ClientPacketType.KickPlayer:           HandleKickPlayer(_peer, _reader);           break;
                    case ClientPacketType.ChangeColour:         HandleChangeColour(_peer, _reader);         break;
                    // ---
                    case ClientPacketType.StartGame:            HandleStartGame(_peer, _reader);            break;
                    case ClientPacketType.SendReady:            HandleSendReady(_peer, _reader);            break;
                    // ---
                    case ClientPacketType.SendInGameInputs:     HandlePlayerInputs(_peer, _reader);         break;
                    // The in-game handlers from here to GetZoneDamages do nothing unless the
                    // sender's player is in a registered lobby, which TryGetPlayerLobby checks.
                    case ClientPacketType.SendShoot:            HandleShoot(_peer, _reader);            break;
                    case ClientPacketType.SendLoot:             HandleLoot(_peer, _reader);             break;
                    case ClientPacketType.GetZoneDamages:       HandleZoneDamages(_peer, _reader);      break;
                    // ---
                    case ClientPacketType.SendChat:             HandleSendChat(_peer, _reader);             break;
                    case ClientPacketType.Ping:                 HandlePing(_peer, _reader);                 break;
                }
            }
        }
        /// <summary>
        /// Wrappers are only removed after the lobby cleanup, because RemovePeerFromLobby and
        /// SendPlayerLeftLobby read this peer's entry.
        /// </summary>
        public void OnPeerDisconnected(NetPeer _peer, DisconnectInfo _info)
        {
            if(peers.TryGetValue(_peer, out NetworkPeer np)) {
                RemovePeerFromLobby(_peer);
                peers.Remove(_peer);

                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "Client disconnected: {0} [id={1}] (reason: {2})", _peer.Address, np.GetID(), _info.Reason.ToString());
            }

        }
        public void OnNetworkError(IPEndPoint _endPoint, SocketError _socketError) 
        {
        }
        public void OnNetworkLatencyUpdate(NetPeer _peer, int _latency) 
        {
        }
        public void OnNetworkReceiveUnconnected(IPEndPoint _remoteEndPoint, NetPacketReader _reader, UnconnectedMessageType _type) 
        {
        }


        /// ################### MESSAGES HANDLING ####################

        // Get Data
        private void HandlePlayerSettings(NetPeer _peer, NetPacketReader _reader) {
            // Logs the received packet before its fields are read. The only field read is one
            // float, which is stored under the settings key "sensitivity".
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ClientPacketType.SendSettings, _reader);

            float sensitivity = _reader.GetFloat();
            peers[_peer].GetPlayer().SetSettings("sensitivity", sensitivity);
        }

        private void HandleIntroduce(NetPeer _peer, NetPacketReader _reader) {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ClientPacketType.Introduce, _reader);

            // The new nickname is stored as received, with no length, emptiness or uniqueness
            // check here.
            string nickname = _reader.GetString();
            string prevName = peers[_peer].GetPlayer().GetNickname();
            peers[_peer].GetPlayer().SetNickname(nickname);

            // The confirmation quotes both the old and the new nickname, so the old one is read
            // before SetNickname overwrites it.
            SendSuccess(_peer, "INTRODUCE_SUCCESS", "Nickname updated!", "Your nickname has been updated from '" + prevName + "' to '" + nickname + "'.");
        }



        // Lobbies
        private void HandleCreateLobby(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ClientPacketType.CreateLobby, _reader);

            string name = _reader.GetString();
            // The fields are read in order: the name string, then a uint capacity. A client must
            // write them in that same order.
            uint capacity = _reader.GetUInt();

            if (IsLobbyNameTaken(name)) {
                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "Lobby creation impossible. Reason : Name '{0}' already taken.", name);
                SendError(_peer, "LOBBY_UI_NAME_TAKEN", "Name already taken !", "The name '" + name + "' is already taken. Please choose another one.");

                // No lobby is created and the counter is not advanced, so a rejected name leaves
                // no gap in lobby IDs.
                return; // Return cause function that sends lobbies list to all also sends the list to this client
            }

            // Post-increment uses the current counter value as this lobby's ID and advances it for
            // the next lobby. The creator's player ID is passed to the Lobby constructor along
            // with the capacity and the shared colour table.
            Lobby newLobby = new((nextLobbyID++).ToString(), name, peers[_peer].GetID(), capacity, coloursData);

            LobbyObject lobbyObject = Instantiate(lobbyPrefab, GameObject.Find("World").transform).GetComponent<LobbyObject>();
            lobbyObject.SetData(newLobby);

            // Registered before AddPlayer below, because SendPlayerJoinedLobby looks the lobby up
            // by this ID.
            lobbies[newLobby.GetID()] = lobbyObject;

            // Subscribed only after registration, because MarkEmptyLobby ignores IDs that are not
            // yet in lobbies.
            newLobby.onLobbyStateChanged += MarkEmptyLobby;

            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, "Creating Lobby [name={0}, capacity={1}]", lobbyObject.GetData().GetName(), lobbyObject.GetData().GetCapacity());

            // If AddPlayer refuses, the lobby stays registered without its creator and the peer
            // stays CONNECTED.
            if (lobbies[newLobby.GetID()].AddPlayer(peers[_peer].GetPlayer(), true)) {
                peers[_peer].SetState(PeerState.IN_LOBBY);
                SendPlayerJoinedLobby(_peer, newLobby.GetID());
            }

            // Send to all connected clients except the one that has asked
            SendLobbiesListToAll();
        }

        private void HandleRequestLobbiesList(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ClientPacketType.RequestLobbiesList, _reader);

            SendLobbiesList(_peer);
        }

        private void HandleJoinLobby(NetPeer _peer, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ClientPacketType.JoinLobby, _reader);

            string lobbyID = _reader.GetString();
            // An invalid or unknown lobby ID is ignored, and the client gets no error back.
            if(ID.CheckID(lobbyID) && lobbies.TryGetValue(lobbyID, out _)) {
                // AddPlayer is called with true, as in HandleCreateLobby.
                if (lobbies[lobbyID].AddPlayer(peers[_peer].GetPlayer(), true)) {         // Player joins the lobby (is returned true) 
                    peers[_peer].SetState(PeerState.IN_LOBBY);
                    SendPlayerJoinedLobby(_peer, lobbyID);
                } else if(lobbies[lobbyID].GetData().WasPlayerKicked(peers[_peer].GetID())) {
                    // Player is trying to join a lobby after being kicked by the same captain
                    SendError(_peer, "LOBBY_KICK", "Can't join the lobby !", "You have been kicked from this lobby, you can't join it again.");
                } else {
                    // Any refusal not explained by an earlier kick is reported to the client as a
                    // full lobby.
                    SendError(_peer, "LOBBY_FULL", "Can't join the lobby !", "This lobby has reached its maximum capacity.");
                }
            }
        }

        private void HandleLeaveLobby(NetPeer _peer, NetPacketReader _reader) {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ClientPacketType.LeaveLobby, _reader);

            RemovePeerFromLobby(_peer);
        }

        private void HandlePromoteCaptain(NetPeer _peer, NetPacketReader _reader) {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ClientPacketType.PromoteCaptain, _reader);

            // The acting player's ID comes from the server-side wrapper, not from the packet, so a
            // client can only act as itself.
            int playerID = peers[_peer].GetID();
            int promotingID = _reader.GetInt();
            string lobbyID = peers[_peer].GetPlayer().GetLobbyID();

            // The lobby is the sender's own, taken from its player data; only the target ID is
            // read from the packet.
            if(ID.CheckID(playerID) && ID.CheckID(promotingID) && ID.CheckID(lobbyID)) {
                if (lobbies.ContainsKey(lobbyID)) {
                    Lobby l = lobbies[lobbyID].GetData();

                    // Only the current captain can hand over the role; a request from anyone else
                    // is dropped silently.
                    if (l.GetCaptainID() == playerID) {
                        l.SetCaptainID(promotingID);
                        l.SendLobbyCaptainChanged();
                    }
                }
            }

        }

        private void HandleKickPlayer(NetPeer _peer, NetPacketReader _reader) {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ClientPacketType.KickPlayer, _reader);

            int playerID = peers[_peer].GetID();
            int kickedID = _reader.GetInt();
            string lobbyID = peers[_peer].GetPlayer().GetLobbyID();

            if (ID.CheckID(playerID) && ID.CheckID(kickedID) && ID.CheckID(lobbyID)) {
                if (lobbies.ContainsKey(lobbyID)) {
                    Lobby l = lobbies[lobbyID].GetData();
                    // Short-circuit order means KickPlayer only runs when the sender is captain;
                    // kickedPlayer is set by KickPlayer and is only used when it returns true.
                    if (l.IsPlayerCaptain(playerID) && lobbies[lobbyID].KickPlayer(kickedID, out Player kickedPlayer)) {
                        SendPlayerKickedFromLobby(lobbyID, kickedPlayer);
                    }
                }
            }
        }

        private void HandleChangeColour(NetPeer _peer, NetPacketReader _reader) {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ClientPacketType.ChangeColour, _reader);

            int playerID = peers[_peer].GetID();
            // The new colour index is read before the old one, so clients must write them in that
            // order.
            int newColour = _reader.GetInt();
            int oldColour = _reader.GetInt();
            string lobbyID = peers[_peer].GetPlayer().GetLobbyID();

            if (ID.CheckID(playerID) && ID.CheckID(lobbyID) && lobbies.ContainsKey(lobbyID)) {
                // Applies the change and then sends two broadcasts through the lobby, so every
                // member sees the new colour set.
                lobbies[lobbyID].GetData().UpdateColours(newColour, oldColour, playerID);
                lobbies[lobbyID].GetData().SendUpdateColours();
                lobbies[lobbyID].GetData().SendPlayersColour();
            }
        }



        // Game
        private void HandleStartGame(NetPeer _peer, NetPacketReader _reader) {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ClientPacketType.StartGame, _reader);

            int playerID = peers[_peer].GetID();
            string lobbyID = peers[_peer].GetPlayer().GetLobbyID();

            if(ID.CheckID(playerID) && ID.CheckID(lobbyID) && lobbies.ContainsKey(lobbyID)) {
                if(lobbies[lobbyID].GetData().IsPlayerCaptain(playerID)) {
                    // The seed, player and room counts, and the spawn table keyed by int come from
                    // InitiateGame and are only sent when it succeeds.
                    if(lobbies[lobbyID].InitiateGame(out int seed, out int nbPlayers, out int nbRooms, out Dictionary<int, Tuple<int, Vector3, Quaternion>> spawns)) {
                        SendStartGame(lobbyID, seed, nbPlayers, nbRooms, spawns);
                    }
                }
            }
        }

        /// <summary>
        /// _lobby is set to null first because an out parameter must be assigned even when CheckID
        /// fails and the lookup is skipped.
        /// </summary>
        private bool TryGetPlayerLobby(Player _p, out LobbyObject _lobby) {
            _lobby = null;
            string lobbyID = _p.GetLobbyID();
            return ID.CheckID(lobbyID) && lobbies.TryGetValue(lobbyID, out _lobby);
        }

        private void HandleSendReady(NetPeer _peer, NetPacketReader _reader) {
            // Unlike the lobby handlers, this and the in-game handlers below do not log the
            // packet; they pass the reader to the lobby unread.
            Player p = peers[_peer].GetPlayer();
            if (TryGetPlayerLobby(p, out LobbyObject lo)) {
                lo.HandlePlayerReady(p, _reader);
            }
        }

        private void HandlePlayerInputs(NetPeer _peer, NetPacketReader _reader) {
            Player p = peers[_peer].GetPlayer();
            if (TryGetPlayerLobby(p, out LobbyObject lo)) {
                lo.HandlePlayerInputs(p, _reader);
            }
        }

        private void HandleShoot(NetPeer _peer, NetPacketReader _reader) {
            Player p = peers[_peer].GetPlayer();
            if (TryGetPlayerLobby(p, out LobbyObject lo)) {
                lo.HandlePlayerShoot(p, _reader);
            }
        }

        private void HandleLoot(NetPeer _peer, NetPacketReader _reader) {
            Player p = peers[_peer].GetPlayer();
            if (TryGetPlayerLobby(p, out LobbyObject lo)) {
                // Loot packets go to the shared LootManager rather than to the lobby, together
                // with the lobby and the sender's player ID.
                LootManager.Instance.ReceiveLootEvent(_reader, lo, p.GetID());
            }
        }

        private void HandleZoneDamages(NetPeer _peer, NetPacketReader _reader) {
            Player p = peers[_peer].GetPlayer();
            if (TryGetPlayerLobby(p, out LobbyObject lo)) {
                lo.HandleZoneDamages(p, _reader);
            }
        }


        // Chat
        private void HandleSendChat(NetPeer _peer, NetPacketReader _reader) {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ClientPacketType.SendChat, _reader);

            Player p = peers[_peer].GetPlayer();
            if (TryGetPlayerLobby(p, out LobbyObject lo)) {
                // Chat is only relayed inside the sender's lobby; chat from a player with no valid
                // lobby is dropped.
                lo.HandleChat(p, _reader);
            }
        }

        // Network
        private void HandlePing(NetPeer _peer, NetPacketReader _reader) {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.LOW, SERVER_TAG, ClientPacketType.Ping, _reader);

            int playerID = peers[_peer].GetID();
            // Reads one byte identifying the ping; NetworkPeer.ComputePing uses it to measure that
            // peer's round trip.
            byte id = _reader.GetByte();
            peers[_peer].ComputePing(id);
        }


        /// #################### MESSAGES SENDING  ####################

        // Data
        private void SendWelcomePlayer(NetPeer _peer)
        {
            // Layout: a packet-type byte, then the int player ID. It is sent reliably but
            // unordered.
            NetDataWriter writer = new();
            writer.Put((byte)ServerPacketType.WelcomePlayer);
            writer.Put(peers[_peer].GetID());
            _peer.Send(writer, DeliveryMethod.ReliableUnordered);

            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ServerPacketType.WelcomePlayer, writer);

            // This packet is sent right after the welcome, but with ReliableUnordered delivery the
            // client may receive it first.
            SendLobbiesList(_peer);
        }

        // Lobbies
        private void SendPlayerJoinedLobby(NetPeer _peer, string _lobbyID) {
            // The joining player gets the full lobby state first. The join is then announced
            // through the lobby, and the current colour assignments are sent.
            lobbies[_lobbyID].GetData().SendLobbyDataToPlayer(peers[_peer].GetPlayer());
            lobbies[_lobbyID].GetData().SendPlayerJoinedLobby(peers[_peer].GetPlayer());

            lobbies[_lobbyID].GetData().SendUpdateColours();

            // Clients still browsing lobbies see the new player count.
            SendLobbiesListToAll();
        }

        private void SendPlayerLeftLobby(string _lobbyID, NetPeer _peer) {
            if (lobbies.ContainsKey(_lobbyID)) {
                // The lobby's own broadcast is skipped when the ID is not registered, as with "-1"
                // from RemovePeerFromLobby.
                lobbies[_lobbyID].GetData().SendPlayerLeftLobby(peers[_peer].GetID());
            }

            NetDataWriter writer = new();
            writer.Put((byte)ServerPacketType.PlayerLeftLobby);
            writer.Put(_lobbyID);
            writer.Put(peers[_peer].GetID());
            // The leaving peer is sent the PlayerLeftLobby packet directly, with the lobby ID and
            // its own player ID.
            _peer.Send(writer, DeliveryMethod.ReliableUnordered);

            SendLobbiesListToAll();
        }

        private void SendPlayerKickedFromLobby(string _lobbyID, Player _kickedPlayer) {
            // A kick sends the same packet as a voluntary leave, so the client handles both the
            // same way. It is sent to the kicked player's own peer.
            lobbies[_lobbyID].GetData().SendPlayerLeftLobby(_kickedPlayer.GetID());

            NetDataWriter writer = new();
            writer.Put((byte)ServerPacketType.PlayerLeftLobby);
            writer.Put(_lobbyID);
            writer.Put(_kickedPlayer.GetID());
            _kickedPlayer.GetPeer().Send(writer, DeliveryMethod.ReliableUnordered);

            SendLobbiesListToAll();
        }

        private void SendLobbiesList(NetPeer _peer) {
            NetDataWriter lobbyWriter = new();
            lobbyWriter.Put((byte)ServerPacketType.SendLobbiesList);
            // The count header is the number of registered lobbies. A lobby with null data still
            // writes a placeholder record, so the number of records always matches the header.
            lobbyWriter.Put(lobbies.Count);

            foreach (LobbyObject lo in lobbies.Values) {
                Lobby l = lo.GetData();
                if (l != null) {
                    lobbyWriter.Put(l.GetID());
                    lobbyWriter.Put(l.GetName());
                    lobbyWriter.Put(l.GetCaptainID());
                    lobbyWriter.Put(l.GetCapacity());
                    // The player count is written as a uint and followed by exactly that many int
                    // player IDs, so a client reads the IDs using this count.
                    lobbyWriter.Put((uint)l.GetPlayers().Count);
                    foreach (int playerID in l.GetPlayers().Keys) {
                        lobbyWriter.Put(playerID);
                    }
                } else {
                    // The placeholder fills each slot that a real record starts with: ID "-1", an
                    // empty name, captain -1, then zero for capacity and zero players, with no ID
                    // list after it.
                    lobbyWriter.Put("-1");
                    lobbyWriter.Put("");
                    lobbyWriter.Put(-1);
                    lobbyWriter.Put((uint)0);
                    lobbyWriter.Put((uint)0);
                }
            }
            _peer.Send(lobbyWriter, DeliveryMethod.ReliableUnordered);

            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ServerPacketType.SendLobbiesList, lobbyWriter);
        }

        /// <summary>
        /// Peers that are IN_LOBBY, or not yet marked CONNECTED, are skipped; they get the list
        /// through other paths, such as SendWelcomePlayer.
        /// </summary>
        private void SendLobbiesListToAll() {
            foreach (NetworkPeer np in peers.Values) {
                if (np.GetState() == PeerState.CONNECTED) {
                    SendLobbiesList(np.GetPeer());
                }
            }
        }

        // Game
        private void SendStartGame(string _lobbyID, int _seed, int _nbPlayers, int _nbRooms, Dictionary<int, Tuple<int, Vector3, Quaternion>> _spawns) {
            // The lobby broadcasts to its own members; HandleStartGame has already checked that
            // the lobby exists.
            lobbies[_lobbyID].GetData().SendGameStarted(_seed, _nbPlayers, _nbRooms, _spawns);
        }

        // Feedback
        private void SendError(NetPeer _peer, string _type, string _title, string _message) {
            // Layout: a type byte, then three strings. The type string is a key such as
            // "LOBBY_FULL", followed by a title and a message.
            NetDataWriter errorWriter = new();
            errorWriter.Put((byte)ServerPacketType.Error);
            errorWriter.Put(_type);
            errorWriter.Put(_title);
            errorWriter.Put(_message);
            _peer.Send(errorWriter, DeliveryMethod.ReliableUnordered);

            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ServerPacketType.Error, errorWriter);
        }

        /// <summary>
        /// Uses the same layout as SendError under the Success type. It is public, so it can also
        /// be called from outside this class.
        /// </summary>
        public void SendSuccess(NetPeer _peer, string _type, string _title, string _message) {
            NetDataWriter successWriter = new();
            successWriter.Put((byte)ServerPacketType.Success);
            successWriter.Put(_type);
            successWriter.Put(_title);
            successWriter.Put(_message);
            _peer.Send(successWriter, DeliveryMethod.ReliableUnordered);

            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, SERVER_TAG, ServerPacketType.Success, successWriter);
        }


        /// <summary>
        /// Goes to every wrapped peer whatever its state; NetworkUpdate calls it every 50th frame.
        /// </summary>
        private void SendPing() {
            foreach (NetworkPeer np in peers.Values) {
                np.SendPing();
            }
        }

    }
}
