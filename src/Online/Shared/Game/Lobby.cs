/*
 * Holds one lobby's state: players by ID with matching ready flags, a list of kicked IDs, a colour
 * palette with a 16-bit mask of taken colours, a captain ID and a lifecycle state. Methods that
 * change this state update the collections and the mask, then raise the public Action callbacks;
 * they do not send packets themselves. The Send methods write a packet-type byte, usually followed
 * by the lobby id and then current fields, into a NetDataWriter. They either broadcast it through
 * SendPacket or send it to one player's peer. After each add or remove, UpdateState moves the
 * lobby between EMPTY and AVAILABLE.
 */
using System;
using System.Collections.Generic;
using LiteNetLib.Utils;
using Online.Shared.Utils;
using UnityEngine;

namespace Online.Shared.Game
{
    public class Lobby
    {
        /// <summary>
        /// UpdateState only switches between EMPTY and AVAILABLE and leaves END alone. START, GAME
        /// and END are reached only through ChangeState, which StartGame calls with GAME.
        /// </summary>
        public enum LobbyState
        {
            AVAILABLE = 0x00,
            EMPTY = 0x01,
            START = 0x02,
            GAME = 0x03,
            END = 0x04
        }
        /// <summary>
        /// Capacity given by the parameterless constructor. AddPlayer refuses a join once the
        /// player count reaches the capacity.
        /// </summary>
        public const uint DEFAULT_CAPACITY = 0x00000043;

        /// <summary>
        /// "-1" is the parameterless default, and RemovePlayer also hands "-1" to a player it
        /// removes.
        /// </summary>
        private string id;
        private string title;
        private uint capacity;
        /// <summary>
        /// Keyed by player ID. AddPlayer writes an ID that is already present over its old entry,
        /// and readyPlayers gets the same key at the same time.
        /// </summary>
        private Dictionary<int, Player> players;
        private Dictionary<int, bool> readyPlayers;
        private LobbyState state;
        private int captainID;
        /// <summary>
        /// Only KickPlayer adds entries and nothing here removes them, so AddPlayer refuses a
        /// kicked ID for as long as this lobby exists.
        /// </summary>
        private List<int> kickedPlayers;
        /// <summary>
        /// Keyed by palette index. GetFreeColours assumes the keys are 0 to Count-1, and
        /// UpdateColours reads colours[_new] directly.
        /// </summary>
        private Dictionary<int, Tuple<Color, string>> colours;
        /// <summary>
        /// Bit i set means palette index i is taken. A ushort has bits for indices 0 to 15.
        /// </summary>
        private ushort colourMask;
        /// <summary>
        /// Used as the log source. It stays empty with the parameterless constructor, and SetID
        /// does not rebuild it.
        /// </summary>
        private string tag;

        /// <summary>
        /// Every callback is invoked with ?. so unsubscribed ones are skipped. Each one passes the
        /// lobby id first, except onColourChange, which passes the mask, and onPlayerKilled, which
        /// passes three IDs.
        /// </summary>
        public Action<string, LobbyState> onLobbyStateChanged;
        public Action<string, Player> onPlayerJoined;
        public Action<string, int> onPlayerLeft;
        public Action<string> onLobbyUpdated;
        public Action<string> onLobbyCleared;
        public Action<string, int> onLobbyCaptainChanged;
        public Action<string, int> onPlayerKicked;
        public Action<ushort> onColourChange;
        public Action<int, int, int> onPlayerKilled;

        /// <summary>
        /// The palette starts empty, so GetFreeColours returns nothing and a player added with
        /// _giveColour gets index -1 and white.
        /// </summary>
        public Lobby ()
        {
            this.id = "-1";
            this.title = "";
            this.capacity = DEFAULT_CAPACITY;
            this.players = new Dictionary<int, Player>();
            this.readyPlayers = new Dictionary<int, bool>();
            this.state = LobbyState.EMPTY;
            this.captainID = -1;
            this.kickedPlayers = new List<int>();
            this.colours = new Dictionary<int, Tuple<Color, string>>();
            this.colourMask = 0;
            this.tag = "";
        }

        /// <summary>
        /// The _colours dictionary is kept by reference rather than copied. The state starts as
        /// EMPTY, and the captain ID is not required to belong to a player in the lobby.
        /// </summary>
        public Lobby (string _id, string _name, int _captainID, uint _capacity, Dictionary<int, Tuple<Color, string>> _colours)
        {
            this.id = _id;
            this.title = _name;
            this.captainID = _captainID;
            this.capacity = _capacity;
            this.state = LobbyState.EMPTY;
            this.players = new Dictionary<int, Player>();
            this.readyPlayers = new Dictionary<int, bool>();
            this.kickedPlayers = new List<int>();
            this.colours = _colours;
            this.colourMask = 0;
            this.tag = string.Format("{0}_{1}", "LOBBY", this.id);
        }
        /// <summary>
        /// Only changes the state and raises onLobbyStateChanged; no packet is sent.
        /// </summary>
        public void StartGame()
        {
            this.ChangeState(LobbyState.GAME);
        }
        /// <summary>
        /// Goes to every player except the one who joined, by using that player's ID as the skip
        /// ID. Field order: type, lobby id, player id, nickname, colour index, then r, g and b as
        /// floats. A reader must follow this same order.
        /// </summary>
        public void SendPlayerJoinedLobby(Player _player)
        {
            NetDataWriter l_Writer = new NetDataWriter();
            l_Writer.Put((byte)Networking.ServerPacketType.PlayerJoinedLobby);
            l_Writer.Put(this.id);

            l_Writer.Put(_player.GetID());
            l_Writer.Put(_player.GetNickname());
            l_Writer.Put(_player.GetColourIndex());
            l_Writer.Put(_player.GetColour().r);
            l_Writer.Put(_player.GetColour().g);
            l_Writer.Put(_player.GetColour().b);
            this.SendPacket(l_Writer, LiteNetLib.DeliveryMethod.ReliableUnordered, _player.GetID());
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, this.tag, Networking.ServerPacketType.PlayerJoinedLobby, l_Writer);
        }
        /// <summary>
        /// If this is called after RemovePlayer, the leaving player is already out of players and
        /// does not receive the packet.
        /// </summary>
        public void SendPlayerLeftLobby(int _playerID)
        {
            NetDataWriter l_Writer = new NetDataWriter();
            l_Writer.Put((byte)Networking.ServerPacketType.PlayerLeftLobby);
            l_Writer.Put(this.id);
            l_Writer.Put(_playerID);
            this.SendPacket(l_Writer, LiteNetLib.DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, this.tag, Networking.ServerPacketType.PlayerLeftLobby, l_Writer);
        }
        /// <summary>
        /// Writes the current captainID, so SetCaptainID must be called first for the new captain
        /// to be sent.
        /// </summary>
        public void SendLobbyCaptainChanged()
        {
            NetDataWriter l_Writer = new NetDataWriter();
            l_Writer.Put((byte)Networking.ServerPacketType.LobbyCaptainChanged);
            l_Writer.Put(this.id);
            l_Writer.Put(this.captainID);
            this.SendPacket(l_Writer, LiteNetLib.DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, this.tag, Networking.ServerPacketType.LobbyCaptainChanged, l_Writer);
        }
        /// <summary>
        /// Layout: header, title, captain, player count, capacity, colour count, mask, then r, g, b
        /// and name for each colour, then id, nickname and colour index for each player. Colours
        /// are written in the dictionary's enumeration order without their keys.
        /// </summary>
        public void SendLobbyDataToPlayer(Player _player)
        {
            NetDataWriter l_Writer = new NetDataWriter();
            l_Writer.Put((byte)Networking.ServerPacketType.SendLobbyData);
            l_Writer.Put(this.id);
            l_Writer.Put(this.title);
            l_Writer.Put(this.captainID);
            l_Writer.Put(this.players.Count);
            l_Writer.Put(this.capacity);

            l_Writer.Put(this.colours.Count);
            l_Writer.Put(this.colourMask);
            foreach(Tuple<Color, string> l_ColourEntry in this.colours.Values)
            {
                l_Writer.Put(l_ColourEntry.Item1.r);
                l_Writer.Put(l_ColourEntry.Item1.g);
                l_Writer.Put(l_ColourEntry.Item1.b);
                l_Writer.Put(l_ColourEntry.Item2);
            }

            foreach(Player l_Player in this.players.Values)
            {
                l_Writer.Put(l_Player.GetID());
                l_Writer.Put(l_Player.GetNickname());
                // A colour index that is not a key in the palette, such as -1 for a player without
                // a colour, is sent as -1.
                if(this.colours.ContainsKey(l_Player.GetColourIndex()))
                    l_Writer.Put(l_Player.GetColourIndex());
                else
                    l_Writer.Put(-1);
            }
            // Sent straight to this one peer, without the null check that SendPacket applies.
            _player.GetPeer().Send(l_Writer, LiteNetLib.DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, this.tag, Networking.ServerPacketType.SendLobbyData, l_Writer);
        }

        /// <summary>
        /// Each spawn entry is written as its key, then Item1, then position x, y, z, then rotation
        /// w, x, y, z. No entry count is written before the loop.
        /// </summary>
        public void SendGameStarted(int _seed, int _nbPlayers, int _nbRooms, Dictionary<int, System.Tuple<int, Vector3, Quaternion>> _spawns)
        {
            NetDataWriter l_Writer = new NetDataWriter();
            l_Writer.Put((byte)Networking.ServerPacketType.InitiateGame);
            l_Writer.Put(this.id);

            l_Writer.Put(_seed);
            l_Writer.Put(_nbPlayers);
            l_Writer.Put(_nbRooms);
            
            foreach(KeyValuePair<int, System.Tuple<int, Vector3, Quaternion>> kvp in _spawns)
            {
                l_Writer.Put(kvp.Key);
                l_Writer.Put(kvp.Value.Item1);
                l_Writer.Put(kvp.Value.Item2.x);
                l_Writer.Put(kvp.Value.Item2.y);
                l_Writer.Put(kvp.Value.Item2.z);
                l_Writer.Put(kvp.Value.Item3.w);
                l_Writer.Put(kvp.Value.Item3.x);
                l_Writer.Put(kvp.Value.Item3.y);
                l_Writer.Put(kvp.Value.Item3.z);
            }

            this.SendPacket(l_Writer, LiteNetLib.DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, this.tag, Networking.ServerPacketType.InitiateGame, l_Writer);
        }
        /// <summary>
        /// Sends to every player in the lobby except the one whose ID equals _skipID. The default
        /// of -1 sends to all of them. A client's copy of a lobby has no connections: it sends nothing.
        /// </summary>
        public void SendPacket(NetDataWriter _writer, LiteNetLib.DeliveryMethod _method, int _skipID = -1)
        {
            foreach (Player l_Player in this.players.Values)
            {
                if (l_Player.GetID() != _skipID)
                {
                    // A player with no peer is skipped rather than causing a failure.
                    l_Player.GetPeer()?.Send(_writer, _method);
                }
            }
        }
        /// <summary>
        /// Only the mask is sent. Receivers match its bits against the palette they got from
        /// SendLobbyData.
        /// </summary>
        public void SendUpdateColours()
        {
            NetDataWriter l_Writer = new NetDataWriter();
            l_Writer.Put((byte)Networking.ServerPacketType.UpdateColourPicker);
            l_Writer.Put(this.id);

            l_Writer.Put(this.colourMask);
            this.SendPacket(l_Writer, LiteNetLib.DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, this.tag, Networking.ServerPacketType.UpdateColourPicker, l_Writer);
        }
        /// <summary>
        /// Unlike the other packets, no lobby id follows the type byte. The player count comes
        /// first, then id, colour index and r, g, b for each player.
        /// </summary>
        public void SendPlayersColour()
        {
            NetDataWriter l_Writer = new NetDataWriter();
            l_Writer.Put((byte)Networking.ServerPacketType.SetPlayersColour);
            l_Writer.Put(this.players.Count);
            foreach(Player l_Player in this.players.Values)
            {
                Color l_PlayerColour = l_Player.GetColour();
                l_Writer.Put(l_Player.GetID());
                l_Writer.Put(l_Player.GetColourIndex());
                l_Writer.Put(l_PlayerColour.r);
                l_Writer.Put(l_PlayerColour.g);
                l_Writer.Put(l_PlayerColour.b);
            }

            this.SendPacket(l_Writer, LiteNetLib.DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, this.tag, Networking.ServerPacketType.SetPlayersColour, l_Writer);
        }

        public int GetPlayersCount()
        {
            return this.players.Count;
        }
        public Dictionary<int, Player> GetPlayers()
        {
            return this.players;
        }

        /// <summary>
        /// Checks run in order: kicked, then full. Either failure returns false with no callback.
        /// For example, with capacity 4 and 4 players a fifth join is refused, and so is a player
        /// whose ID is already present. When there is room, a repeated ID replaces its entry and
        /// resets its ready flag to false.
        /// </summary>
        public bool AddPlayer(Player _player, bool _giveColour)
        {
            if (this.WasPlayerKicked(_player.GetID()))
                return false;
            if(this.players.Count >= this.capacity)
                return false;

            // The entry has to exist before the colour is chosen, because UpdateColours does
            // nothing for an ID that is not in players.
            this.players[_player.GetID()] = _player;
            this.players[_player.GetID()].SetLobby(this.id);
            this.readyPlayers[_player.GetID()] = false;
            // With _giveColour false, the player keeps whatever colour index it already had, and
            // no mask bit is set for it.
            if (_giveColour)
            {
                List<int> l_FreeColors = this.GetFreeColours();
                // Random.Range with int bounds excludes the upper bound, so 3 free colours give a
                // pick among list positions 0 to 2. With every colour taken (or none at all) the
                // player joins without one: index -1 and white, as a refused colour change leaves it.
                if (l_FreeColors.Count > 0)
                {
                    int l_ChosenColour = l_FreeColors[UnityEngine.Random.Range(0, l_FreeColors.Count)];
                    // Passing -1 as the old index makes FreeColour a no-op, since the player held
                    // no colour bit here.
                    this.UpdateColours(l_ChosenColour, -1, _player.GetID());
                }
                else
                {
                    _player.SetColourIndex(-1);
                    _player.SetColour(Color.white);
                }
            }

            // These callbacks fire before UpdateState, so a handler for the first join still sees
            // the state as EMPTY.
            this.onPlayerJoined?.Invoke(this.id, this.players[_player.GetID()]);
            this.onLobbyUpdated?.Invoke(this.id);
            this.UpdateState();
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, this.tag, "Player joined lobby : [id={0}, nickname={1}]", this.players[_player.GetID()].GetID(), this.players[_player.GetID()].GetNickname());
            return true;
        }
        public Player GetPlayer(int _id)
        {
            if(this.players.TryGetValue(_id, out Player l_Found))
                return l_Found;
            return null;
        }
        public bool ContainsPlayer(int _id)
        {
            return this.players.ContainsKey(_id);
        }
        /// <summary>
        /// After removal the order is: drop the ready flag, set the player's lobby to "-1", clear
        /// its colour bit, run UpdateState (which may raise EMPTY), then raise onPlayerLeft,
        /// onColourChange and onLobbyUpdated. The captain is not reassigned here, and the player's
        /// own colour index is left unchanged.
        /// </summary>
        public bool RemovePlayer(int _id)
        {
            bool l_Success = false;
            if(this.players.ContainsKey(_id))
            {
                Player l_Player = this.players[_id];
                l_Success = this.players.Remove(_id);
                if(l_Success)
                {
                    Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, this.tag, "Player removed from lobby : [id={0}]", _id);
                    this.readyPlayers.Remove(_id);
                    l_Player.SetLobby("-1");
                    this.FreeColour(l_Player.GetColourIndex());
                    this.UpdateState();
                    this.onPlayerLeft?.Invoke(id, _id);
                    this.onColourChange?.Invoke(this.colourMask);
                    this.onLobbyUpdated?.Invoke(this.id);
                }
            }
            return l_Success;
        }
        public bool RemovePlayer(Player _player)
        {
            return this.RemovePlayer(_player.GetID());
        }
        public void RemoveAllPlayers()
        {
            // Iterates over a copy, because RemovePlayer removes entries from the dictionary, and
            // changing a Dictionary while enumerating it throws.
            List<Player> l_List = new List<Player>(this.players.Values);
            foreach(Player l_Player in l_List)
                this.RemovePlayer(l_Player);
            l_List.Clear();
            // By this point the removals above have already emptied these collections.
            // onLobbyCleared is raised after the per-player callbacks.
            this.players.Clear();
            this.readyPlayers.Clear();
            this.onLobbyCleared?.Invoke(this.id);
        }
        
        /// <summary>
        /// The ID is recorded only if the player was present. Kicking an absent ID returns false
        /// and does not bar it from joining. onPlayerKicked fires after the removal callbacks.
        /// </summary>
        public bool KickPlayer(int _playerID)
        {
            if(this.RemovePlayer(_playerID))
            {
                this.kickedPlayers.Add(_playerID);
                this.onPlayerKicked?.Invoke(this.id, _playerID);
                return true;
            }
            return false;
        }
        public bool WasPlayerKicked(int _playerID)
        {
            return this.kickedPlayers.Contains(_playerID);
        }
        /// <summary>
        /// Adds an entry even for an ID that is not in players.
        /// </summary>
        public void SetPlayerReady(int _id, bool _ready)
        {
            this.readyPlayers[_id] = _ready;
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, this.tag, "Player '{0}' is now ready to play.", _id);
        }
        public Dictionary<int, bool> GetPlayersReady()
        {
            return this.readyPlayers;
        }

        /// <summary>
        /// Only forwards the IDs to onPlayerKilled; no lobby state changes.
        /// </summary>
        public void KillPlayer(int _victimID, int _victimDamageableID, int _attackerDamageableID)
        {
            this.onPlayerKilled?.Invoke(_victimID, _victimDamageableID, _attackerDamageableID);
        }
        /// <summary>
        /// Examples: in GAME, when the last player leaves the state goes to EMPTY; in GAME with
        /// players left it stays GAME; END never changes here.
        /// </summary>
        private void UpdateState()
        {
            if(this.state != LobbyState.END)
            {
                if(this.players.Count <= 0)
                {
                    this.ChangeState(LobbyState.EMPTY);
                }
                else 
                {
                    if(this.state == LobbyState.EMPTY)
                        this.ChangeState(LobbyState.AVAILABLE);
                }
            }
        }
        /// <summary>
        /// Sets the new bit before clearing the old one. Example: with mask 0b0101, a player
        /// holding colour 2 who picks colour 1 goes to 0b0111 and then 0b0011. If _new is already
        /// set, the player is reset to index -1 and white, and _old is freed. Nothing happens if
        /// _who is not in the lobby.
        /// </summary>
        public void UpdateColours(int _new, int _old, int _who)
        {
            if(this.players.TryGetValue(_who, out Player l_Found))
            {
                if(this.IsColourFree(_new))
                {
                    this.TakeColour(_new);
                    this.FreeColour(_old);
                    l_Found.SetColourIndex(_new);
                    l_Found.SetColour(this.colours[_new].Item1);
                    this.onColourChange?.Invoke(this.colourMask);
                }
                else 
                {
                    this.FreeColour(_old);
                    l_Found.SetColourIndex(-1);
                    l_Found.SetColour(Color.white);
                }
            }
        }
        /// <summary>
        /// Example: with mask 0b0101, index 1 gives 0b0101 &amp; 0b0010 = 0, so the colour is free.
        /// </summary>
        private bool IsColourFree(int _index)
        {
            return (this.colourMask & (1 << _index)) == 0;
        }
        private void TakeColour(int _index)
        {
            if(_index != -1)
                this.colourMask |= (ushort)(1 << _index);
        }
        private void FreeColour(int _index)
        {
            if(_index != -1)
                this.colourMask &= (ushort)~(1 << _index);
        }
        /// <summary>
        /// Example: with 4 palette colours and mask 0b0101, the result is [1, 3].
        /// </summary>
        private List<int> GetFreeColours()
        {
            List<int> l_Free = new List<int>();
            for(int l_I = 0; l_I < this.colours.Count; ++l_I)
                if(this.IsColourFree(l_I))
                    l_Free.Add(l_I);
            return l_Free;
        }
        /// <summary>
        /// Replaces the whole mask without touching any player's colour index.
        /// </summary>
        public void UpdateMask(ushort _mask)
        {
            this.colourMask = _mask;
            this.onColourChange?.Invoke(this.colourMask);
        }

        /// <summary>
        /// Does not rebuild the tag or change the lobby id already stored in players.
        /// </summary>
        public void SetID(string _id)
        {
            this.id = _id;
        }
        public string GetID()
        {
            return this.id;
        }
        public void SetName(string _name)
        {
            this.title = _name;
        }
        public string GetName()
        {
            return this.title;
        }
        public void SetCapacity(uint _capacity)
        {
            this.capacity = _capacity;
        }
        public uint GetCapacity()
        {
            return this.capacity;
        }
        /// <summary>
        /// Raises both callbacks even when the ID is unchanged, and does not check that the ID
        /// belongs to a player in the lobby.
        /// </summary>
        public void SetCaptainID(int _id)
        {
            this.captainID = _id;
            this.onLobbyCaptainChanged?.Invoke(this.id, this.captainID);
            this.onLobbyUpdated?.Invoke(this.id);
        }
        public int GetCaptainID()
        {
            return this.captainID;
        }
        public bool IsPlayerCaptain(int _playerID)
        {
            return this.captainID == _playerID;
        }
        public LobbyState GetState()
        {
            return this.state;
        }
        /// <summary>
        /// Always raises the callback and logs, even when the new state equals the old one.
        /// </summary>
        public void ChangeState(LobbyState _newState)
        {
            this.state = _newState;
            this.onLobbyStateChanged?.Invoke(this.id, this.state);
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, this.tag, "Updated lobby state : [state={0}]", this.state.ToString());
        }
        public string GetTag()
        {
            return this.tag;
        }

        /// <summary>
        /// Returns the live palette, so changes made through it bypass the mask and raise no
        /// callbacks. The same holds for GetPlayers and GetPlayersReady.
        /// </summary>
        public Dictionary<int, Tuple<Color, string>> GetColours()
        {
            return this.colours;
        }
        public ushort GetColoursMask()
        {
            return this.colourMask;
        }
    }
}
