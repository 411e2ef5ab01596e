/*
 * Runs one game lobby in the scene, on the server and on clients. SetData resets the lobby's
 * tables and lifts it to its own height. Then the server calls InitiateGame, or a client calls
 * StartGame; both build the map and spawn players. InGameUpdate, called each frame, moves the
 * lobby through START (a ready check every five seconds), GAME (player and enemy snapshots) and
 * END (a clear after ten seconds). Incoming packets reach the Handle and Update methods, which
 * find entities by ID in the shared entities table; players holds the non-local player objects,
 * and the local client's object is kept apart.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using LiteNetLib;
using LiteNetLib.Utils;

using Online.Shared.Utils;
using Online.Shared.Networking;

using Loot;


namespace Online.Shared.Game
{
    public class LobbyObject : MonoBehaviour
    {
        private const string LOBBY_PREFIX       = "LOBBY";
        /// <summary>
        /// Seconds the players get to report ready, counted from InitiateGame, before
        /// CheckIfPlayersAreReady removes those who are not ready.
        /// </summary>
        private const float WAITING_TIMER       = 60.0f;    

        /// <summary>
        /// Lobby model that holds membership, readiness, colours, state and packet sending; most
        /// methods go through it.
        /// </summary>
        private Lobby lobbyData;
        /// <summary>
        /// Player objects keyed by player ID. On a client the local player is not in here; it lives
        /// in client.
        /// </summary>
        private Dictionary<int, PlayerObject> players;
        /// <summary>
        /// Every damageable thing keyed by entity ID, which is not the same number as a player ID.
        /// It holds the GameObject and its IDamageable; the IDamageable is null for enemies created
        /// from snapshots.
        /// </summary>
        private Dictionary<int, Tuple<GameObject, IDamageable>> entities;
        /// <summary>
        /// Holds the local player's GameObject on a client once SpawnClient has run; it stays empty
        /// on the server.
        /// </summary>
        private Validator<GameObject> client;
        private GameLoop_Manager gameLoopManager;

        /// <summary>
        /// Enemy entity IDs already killed on this client, so that later snapshots do not create
        /// them again.
        /// </summary>
        private List<int> deadEntities;
        /// <summary>
        /// Server-side count of players not yet dead for good, used by KillPlayer to detect the
        /// last one standing.
        /// </summary>
        private int alivePlayers;
        /// <summary>
        /// Seconds accumulated by InGameUpdate toward the next five-second ready check or the
        /// ten-second end delay.
        /// </summary>
        private float counter;
        /// <summary>
        /// Seconds left in the ready window, lowered by each ready check.
        /// </summary>
        private float timer;

        [Header("Lobby settings")]
        [SerializeField] private GameObject clientPrefab;
        /// <summary>
        /// Spawned for every other player; its "Player" child must carry PlayerObject.
        /// </summary>
        [SerializeField] private GameObject playerPrefab;
        /// <summary>
        /// Must carry Map_Generator on its root and a "GameLoop_Manager" child with a
        /// GameLoop_Manager component.
        /// </summary>
        [SerializeField] private GameObject mapGeneratorPrefab;
        
        [Header("Enemies settings")]
        [SerializeField] private GameObject prefabEnemy1_CAC;
        [SerializeField] private GameObject prefabEnemy2_DIST;
        [SerializeField] private GameObject prefabEnemy3_FLY;


        #region InitializationAndFinalization

        // ----------------------------------------------------------------------- //
        /// <summary> Setups every component needed for playing </summary>
        
        public void SetData(string _id, string _name, int _captainID, uint _capacity, Dictionary<int, Tuple<Color, string>> _colours)
        {
            // Builds the Lobby model from raw values and hands it to the overload below.
            SetData(new Lobby(_id, _name, _captainID, _capacity, _colours));
        }

        /// <summary>
        /// Most other methods use these tables without a null check, so this must run before them;
        /// the lobby starts with no players, entities or client.
        /// </summary>
        public void SetData(Lobby _lobby)
        {
            players = new Dictionary<int, PlayerObject>();
            entities = new Dictionary<int, Tuple<GameObject, IDamageable>>();
            this.lobbyData = _lobby;
            client = new Validator<GameObject>();

            alivePlayers = 0;
            deadEntities = new List<int>();

            timer = 0.0f;
            counter = 0.0f;

            // adjust name
            gameObject.name = $"{LOBBY_PREFIX}_{lobbyData.GetName()}_{lobbyData.GetID()}";

            // declare new position
            SetPositionAndRotationFromID(lobbyData.GetID());
        }

        

        // ----------------------------------------------------------------------- //

        /// <summary> Game update method </summary>
        public void InGameUpdate()
        {
            // Lets the update run harmlessly on a lobby that SetData has not set up.
            if (lobbyData == null) return;

            switch (lobbyData.GetState())
            {
                case Lobby.LobbyState.START:
                    // Unscaled time keeps the countdowns at real speed, whatever Time.timeScale
                    // is.
                    counter += Time.unscaledDeltaTime;
                    if (counter >= 5.0f)
                    {
                        // Passes the whole accumulated time, for example 5.02, as the elapsed
                        // time; subtracting 5 keeps the 0.02 for the next check, so checks stay on
                        // a five-second rhythm.
                        CheckIfPlayersAreReady(counter);
                        counter -= 5.0f;
                    }
                    break;

                case Lobby.LobbyState.GAME:
                    // Both snapshots go out on every call while in GAME, so how often they are
                    // sent follows the frame rate.
                    SendInGameSnapshot();
                    SendEnemiesSnapshot();
                    break;

                case Lobby.LobbyState.END:
                    // KillPlayer and UpdateKill reset counter to zero when they enter END, so ten
                    // seconds pass from the last decisive death before the lobby is cleared.
                    counter += Time.unscaledDeltaTime;
                    if (counter >= 10.0f)
                    {
                        EndGame();
                        // Cleared, the lobby is empty: the game is not ended again each frame.
                        lobbyData.ChangeState(Lobby.LobbyState.EMPTY);
                    }
                    break;
            }
        }

        #endregion




        #region StartSequence

        /// <summary>
        /// Server entry point. It picks a random seed and sizes the map at ten rooms per player, so
        /// 4 players give 40 rooms. On success it fills _spawns, keyed by player ID, with an entity
        /// ID, local position and rotation, for sending to clients, which feed them to StartGame.
        /// </summary>
        public bool InitiateGame(out int _seed, out int _nbPlayers, out int _nbRooms, out Dictionary<int, Tuple<int, Vector3, Quaternion>> _spawns)
        {
            // The upper bound of Random.Range is exclusive for ints, so int.MaxValue is never
            // picked as a seed.
            _seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
            _nbPlayers = lobbyData.GetPlayersCount();
            _nbRooms = _nbPlayers * 10;
            _spawns = new Dictionary<int, Tuple<int, Vector3, Quaternion>>();

            if(GenerateMap(_seed, _nbPlayers, _nbRooms, out List<Transform> spawns, out List<Enemy_Spawner> spawners))
            {
                if (lobbyData.GetPlayersCount() <= spawns.Count)
                {
                    int index = 0;
                    foreach(var player in lobbyData.GetPlayers())
                    {
                        // Spawn points go to players in the order GetPlayers enumerates them. Each
                        // player also gets a new entity ID, which is what entities and the hit and
                        // kill messages use.
                        _spawns.Add(player.Key, new Tuple<int, Vector3, Quaternion>(ID.CreateID(ID.EntityType.Player), spawns[index].localPosition, spawns[index].localRotation));
                        index++;
                    }

                    SpawnPlayers(_spawns);

                    // set the waiting timer
                    timer = WAITING_TIMER;
                    // START, together with the timer set just above, starts the ready countdown in
                    // InGameUpdate.
                    lobbyData.ChangeState(Lobby.LobbyState.START);
                    // Counted after spawning, so it matches the player objects that actually
                    // exist.
                    alivePlayers = players.Count;
                    return true;
                }
            }
            else
            {
                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, lobbyData.GetTag(), "Couldn't generate the map properly.");
            }

            // Reached when map generation fails its checks or there are fewer spawn points than
            // players.
            return false;
        }

        /// <summary>
        /// Client counterpart of InitiateGame. It rebuilds the map from the server's seed, player
        /// count and room count, then spawns everyone at the server's positions and entity IDs.
        /// _clientID picks which entry becomes the local player. The generation result is not
        /// checked, and the method returns true.
        /// </summary>
        public bool StartGame(int _seed, int _nbPlayers, int _nbRooms, Dictionary<int, Tuple<int, Vector3, Quaternion>> _data, int _clientID = -1)
        {
            lobbyData.ChangeState(Lobby.LobbyState.START);

            // The same seed, player count and room count as the server's call produce this
            // client's copy of the map.
            GenerateMap(_seed, _nbPlayers, _nbRooms, out List<Transform> spawns, out List<Enemy_Spawner> spawners);
            // Enemies come from the server's snapshots: the client's spawners stay idle.
            foreach (Enemy_Spawner spawner in spawners) spawner.enabled = false;
            // Uses gameLoopManager, which GenerateMap has just set.
            SpawnPlayers(_data, _clientID);

            return true;
        }

        /// <summary>
        /// Spawns the map prefab under the lobby and generates it from the seed. It sets
        /// gameLoopManager, which SpawnPlayers needs, so it has to run first. It succeeds only when
        /// there is exactly one spawn point per player and at least one enemy spawner.
        /// </summary>
        private bool GenerateMap(int _seed, int _nbPlayers, int _nbRooms, out List<Transform> _spawns, out List<Enemy_Spawner> _spawners)
        {
            // instanciating a map generator
            GameObject mapGeneratorObject = Instantiate(mapGeneratorPrefab, transform);
            // A missing "GameLoop_Manager" child would make this line throw before any map is
            // generated.
            gameLoopManager = mapGeneratorObject.transform.Find("GameLoop_Manager").GetComponent<GameLoop_Manager>();
            mapGeneratorObject.transform.position = this.transform.position;
            mapGeneratorObject.transform.rotation = this.transform.rotation;
            mapGeneratorObject.name = "Map";

            // generating the environment using the provided seed, from the parent
            Map_Generator mapGenerator = mapGeneratorObject.GetComponent<Map_Generator>();
            mapGenerator.Setup();
            // The lobby is passed so that the generated map can refer back to it; the returned
            // transforms are the player spawn points.
            _spawns = mapGenerator.GenerateFromServer(_nbRooms, _nbPlayers, _seed, this);
            _spawners = mapGenerator.GetAllSpawners();

            // Each enemy spawner is bound to this lobby so that the enemies it creates can reach
            // this lobby.
            foreach (var spawner in _spawners)
            {
                spawner.SetLobby(this);
            }

            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.MEDIUM, lobbyData.GetTag(), "Map Generation rules : (_spawns.Count == this.lobbyData.GetPlayersCount()) && (_spawners.Count > 0) = ({0} == {1}) && ({2} > 0) = {3}", _spawns.Count, lobbyData.GetPlayersCount(), _spawners.Count, (_spawns.Count == lobbyData.GetPlayersCount()) && (_spawners.Count > 0));

            // Example: 4 players, 4 spawn points and 12 spawners give true; 3 spawn points, or 0
            // spawners, give false.
            return (_spawns.Count == lobbyData.GetPlayersCount()) && (_spawners.Count > 0);
        }

        #endregion




        #region EndSequence

        /// <summary>
        /// Tears the game down: it destroys the GameObjects of player and enemy entities, empties
        /// entities, drops this lobby's loot and removes every player.
        /// </summary>
        public void Clear()
        {
            foreach(KeyValuePair<int, Tuple<GameObject, IDamageable>> entity in entities)
            {
                switch (ID.GetEntityType(entity.Key))
                {
                    case ID.EntityType.Player:
                            Destroy(entity.Value.Item1);
                        break;

                    case ID.EntityType.Ennemy1:
                    case ID.EntityType.Ennemy2:
                    case ID.EntityType.Ennemy3:
                        Destroy(entity.Value.Item1);
                        break;

                    // Bullets are only dropped from the table with the Clear below; nothing
                    // destroys them here.
                    case ID.EntityType.Bullet:
                        break;
                }
            }

            entities.Clear();
            // Loot is cleaned before the players are removed; LootManager.Instance must exist when
            // this runs.
            LootManager.Instance.CleanLobby(this);
            RemoveAllPlayers();
        }

        /// <summary>
        /// Before the timer runs out, the first player who is not ready stops the check and the
        /// lobby stays in START. Once the timer is at or below zero, every player who is not ready
        /// is removed and the game begins with the rest. Example: with a 60 s timer and checks
        /// every 5 s, late players are dropped at about the twelfth check.
        /// </summary>
        private void CheckIfPlayersAreReady(float _accumulatedTime)
        {
            bool isReady = true;
            // The elapsed time is taken off first, so the check that crosses zero already removes
            // late players.
            timer -= _accumulatedTime;
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, lobbyData.GetTag(), "Checking players... (Time left = {0:0.00}s)", timer);
            List<int> idsToRemove = new List<int>();

            // verify if players are ready
            foreach(var el in lobbyData.GetPlayersReady())
            {
                // if not, remove the player from the lobby
                if (!el.Value)
                {
                    // A player who is not ready only counts against the start while time remains;
                    // after that the player is set aside for removal.
                    if (timer <= 0.0f)
                    {
                        Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, lobbyData.GetTag(), "Player '{0}' was not ready on time.", el.Key);
                        idsToRemove.Add(el.Key);
                    }
                    else
                    {
                        isReady = false;
                        break;
                    }
                }
            }


            // Removal waits until the loop is over, so the ready list is not changed while it is
            // being enumerated.
            foreach(int id in idsToRemove)
            {
                RemovePlayer(id);
            }

            // Stays true when everyone was ready, or when the timer had run out and the players
            // who were not ready have been removed.
            if (isReady)
            {
                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, lobbyData.GetTag(), "Every player is ready to play !");
                lobbyData.ChangeState(Lobby.LobbyState.GAME);
            }
        }

        /// <summary>
        /// Creates a new entity ID of the given type and registers the object under it.
        /// </summary>
        public int SubscribeEntity(ID.EntityType _type, GameObject _go, IDamageable _idamageable, bool _setLobby = true)
        {
            int _entityid = ID.CreateID(_type);
            return SubscribeEntity(_entityid, _go, _idamageable, _setLobby);
        }


        /// <summary>
        /// Registers under a given ID, such as one the server chose, and writes that ID into the
        /// damageable. With _setLobby set, the damageable also gets a reference to this lobby.
        /// </summary>
        public int SubscribeEntity(int _id, GameObject _go, IDamageable _idamageable, bool _setLobby = true)
        {
            if (_setLobby)
                _idamageable.SetLobby(this);

            _idamageable.DamageableID = _id;
            // Dictionary.Add throws if the ID is already registered, so one ID can be subscribed
            // only once.
            entities.Add(_id, new Tuple<GameObject, IDamageable>(_go, _idamageable));
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.MEDIUM, lobbyData.GetTag(), "Subscribing an entity. (id={0}, type={1})", _id, ID.GetEntityType(_id).ToString());
            return _id;
        }

        #endregion




        #region EndGame

        /// <summary>
        /// Tears the lobby down and sets Time.timeScale back to normal speed.
        /// </summary>
        public void EndGame()
        {
            Clear();
            Time.timeScale = 1.0f;
        }

        #endregion




        #region PlayerModifiers

        /// <summary>
        /// Only adds the player to the Lobby model; no object is spawned until SpawnPlayers runs.
        /// </summary>
        public bool AddPlayer(Player _player, bool _giveColour)
        {
            return lobbyData.AddPlayer(_player, _giveColour);
        }

        /// <summary>
        /// Destroys the spawned object if there is one, then removes the player from the Lobby
        /// model; the return value is the model's result.
        /// </summary>
        public bool RemovePlayer(int _id)
        {
            if (players.ContainsKey(_id))
            {
                // One who leaves the match alive is no longer among the living.
                if (!players[_id].GetHealth().IsReallyDead())
                    alivePlayers--;
                // Destroys the whole prefab root, not only its "Player" child.
                Destroy(players[_id].GetParent().gameObject);
                players.Remove(_id);
            }

            // Runs even for a player who was never spawned, so players still in the ready phase
            // are removed as well.
            return lobbyData.RemovePlayer(_id);
        }

        /// <summary>
        /// Destroys every spawned player object, then empties both the local table and the Lobby
        /// model.
        /// </summary>
        public void RemoveAllPlayers()
        {
            foreach (var id in players.Keys)
            {
                // Destroys the PlayerObject's own GameObject, which is the "Player" child found in
                // SpawnPlayer.
                Destroy(players[id].gameObject);
            }
            players.Clear();
            lobbyData.RemoveAllPlayers();
        }

        /// <summary>
        /// Looks only at players, so the local client's player on a client is not found.
        /// </summary>
        public bool ContainsPlayer(int _playerID)
        {
            return players.ContainsKey(_playerID);
        }

        /// <summary>
        /// Reads the player before kicking it, so the caller still gets the Player object after it
        /// has left the model.
        /// </summary>
        public bool KickPlayer(int _playerID, out Player _kickedPlayer)
        {
            _kickedPlayer = lobbyData.GetPlayer(_playerID);
            return lobbyData.KickPlayer(_playerID);
        }

        #endregion




        #region PlayerSpawning

        /// <summary>
        /// Instantiates the player prefab under the lobby and links its PlayerObject to the player
        /// data, this lobby and its root. It then places the player, records it by player ID and
        /// registers its health under the server-chosen entity ID.
        /// </summary>
        private void SpawnPlayer(Player _player, Tuple<int, Vector3, Quaternion> _playerData)
        {
            GameObject parent = Instantiate(playerPrefab, transform);
            PlayerObject spawnedPlayer = parent.transform.Find("Player").GetComponent<PlayerObject>();
            Player_Health player_Health;
            parent.transform.Find("Player").TryGetComponent<Player_Health>(out player_Health);

            spawnedPlayer.SetData(_player);
            spawnedPlayer.SetCurrentLobby(this);
            spawnedPlayer.SetParent(parent);

            // set transform stuff
            parent.transform.SetPositionAndRotation(this.transform.position, this.transform.rotation);
            // The spawn position is local to the lobby and lifted by one unit. Example: lobby at
            // y=300 with identity rotation and spawn (5,0,3) give world position (5,301,3).
            parent.transform.localPosition = _playerData.Item2 + new Vector3(0f, 1f, 0f);
            parent.transform.localRotation = _playerData.Item3;

            // set the name
            parent.name = _player.GetNickname();

            // add it to the players
            players.Add(_player.GetID(), spawnedPlayer);
            // The player is recorded under two IDs: its player ID in players and its entity ID in
            // entities.
            SubscribeEntity(_playerData.Item1, parent, spawnedPlayer.GetHealth());

            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, lobbyData.GetTag(), "\tSpawning '{0}' : [entity_id={1}, pos={2}, rot={3}]", _player.GetNickname(), _playerData.Item1, _playerData.Item2, players[_player.GetID()].transform.eulerAngles);
        }

        /// <summary>
        /// Like SpawnPlayer, but for the local player on a client: the object goes into client
        /// instead of players.
        /// </summary>
        private void SpawnClient(Player _client, Tuple<int, Vector3, Quaternion> _playerData)
        {
            GameObject parent = Instantiate(clientPrefab, transform);

            // set the transform stuff
            parent.transform.SetPositionAndRotation(this.transform.position, this.transform.rotation);
            parent.transform.localPosition = _playerData.Item2 + new Vector3(0f, 1f, 0f);
            parent.transform.localRotation = _playerData.Item3;

            // set the name
            parent.name = _client.GetNickname();

            // add it to the players
            client.Set(parent, true);
            // The lobby is not assigned to the client's Player_Health here (_setLobby is false);
            // only its ID and the table entry are set.
            SubscribeEntity(_playerData.Item1, parent, parent.transform.GetComponentInChildren<Player_Health>(), false);

            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, lobbyData.GetTag(), "\tSpawning client : [entity_id={0}, pos={1}, rot={2}]", _playerData.Item1, _playerData.Item2, client.Get().transform.eulerAngles);
        }

        /// <summary>
        /// Spawns one object per entry, keyed by player ID; the entry matching _clientID becomes
        /// the local client. With the default -1 no entry matches, as on the server. GenerateMap
        /// must have run first, since gameLoopManager is used at the end.
        /// </summary>
        public void SpawnPlayers(Dictionary<int, Tuple<int, Vector3, Quaternion>> _data, int _clientID = -1)
        {
            foreach (var data in _data)
            {
                // Player IDs are compared with _clientID, so -1 is never taken for a real player
                // here.
                if (data.Key != _clientID)
                {
                    SpawnPlayer(lobbyData.GetPlayer(data.Key), data.Value);
                }
                else
                {
                    SpawnClient(lobbyData.GetPlayer(data.Key), data.Value);
                }
            }

            // Player loading is complete : prepare to generate cyclic spawn
            gameLoopManager.SetupPlayers();
        }

        /// <summary>
        /// Server-side kill handling. It broadcasts the death and records it in the Lobby model.
        /// Only a death for good lowers alivePlayers, and reaching one or fewer moves the lobby to
        /// END.
        /// </summary>
        public void KillPlayer(int _attackerID, int _victimID)
        {
            // Only entities with a "Player" child that carries PlayerObject are handled, so an
            // enemy victim ID does nothing here.
            if (entities.ContainsKey(_victimID) && entities[_victimID].Item1.transform.Find("Player").TryGetComponent<PlayerObject>(out PlayerObject victim))
            {
                // The broadcast goes out before the model is updated, while the victim is still in
                // entities, which SendDeath requires.
                SendDeath(_victimID, _attackerID);
                lobbyData.KillPlayer(victim.GetID(), _victimID, _attackerID);

                // A dead player stays in players: the players still alive are counted instead. A game
                // already ended is not ended again.
                if (victim.GetHealth().IsReallyDead() && --alivePlayers <= 1 && lobbyData.GetState() != Lobby.LobbyState.END)
                {
                    lobbyData.ChangeState(Lobby.LobbyState.END);
                    counter = 0f;
                    Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, lobbyData.GetTag(), "Only one player is still standing. Ending the game.");
                }
            }
        }

        #endregion




        #region UpdateHandling

        /// <summary>
        /// Routes a server movement update. The local client's player gets it on both
        /// Player_Movement and Player_Controller; other players get it on Player_Movement only.
        /// Unknown IDs are ignored.
        /// </summary>
        public void UpdatePlayerMovements(int _id, Vector3 _position, Vector3 _velocity, Vector2 _view, Player_Movement.playerState _state, int _bufferIndex, int _clientID = -1)
        {
            if (_id == _clientID && client.TryGet(out GameObject go))
            {
                go.transform.Find("Player").GetComponent<Player_Movement>().ReceiveServerData(_position, _velocity, _view, _state, _bufferIndex);
                go.transform.Find("Player").GetComponent<Player_Controller>().ReceiveServerData(_state);
                return;
            }

            if (ContainsPlayer(_id))
            {
                // GetComponent is called on the PlayerObject's own GameObject, so Player_Movement
                // must sit beside PlayerObject.
                players[_id].GetComponent<Player_Movement>().ReceiveServerData(_position, _velocity, _view, _state, _bufferIndex);
            }
        }

        /// <summary>
        /// Applies a stat modifier to the local client's player, or otherwise to a known player;
        /// unknown IDs are ignored.
        /// </summary>
        public void UpdatePlayerStat(int _id, StatModifier _modifier, int _clientID = -1)
        {
            if (_id == _clientID && client.TryGet(out GameObject go))
            {
                go.transform.Find("Player").GetComponentInChildren<PlayerStats>().AddModifier(_modifier);
                return;
            }

            if (ContainsPlayer(_id))
            {
                players[_id].GetComponentInChildren<PlayerStats>().AddModifier(_modifier);
            }
        }

        /// <summary>
        /// XP is applied only when the ID is the local client's; every other ID is ignored.
        /// </summary>
        public void UpdatePlayerXP(int _id, float _value, int _clientID = -1)
        {
            if (_id == _clientID && client.TryGet(out GameObject go))
            {
                PlayerStats playerStats = go.transform.Find("Player").GetComponentInChildren<PlayerStats>();
                
                if(playerStats)
                    playerStats.GetLevel().AddXP(_value);
            }
        }

        /// <summary>
        /// Replays another player's shot in that player's colour; shots whose ID is the local
        /// client's are not replayed from this message.
        /// </summary>
        public void UpdateShot(int _id, Vector3 _startPos, Vector3 _dir, Vector3 _hitPos, int _clientID = -1)
        {
            if (_id != _clientID && ContainsPlayer(_id))
            {
                players[_id].GetWeapon().RemoteClientShoot(_startPos, _dir, players[_id].GetData().GetColour());
            }
        }

        /// <summary>
        /// Client-side hit handling. The victim must be known, and the attacker must be known or be
        /// the zone. Players take damage; enemies get the server's health value directly.
        /// </summary>
        public void UpdateHit(int _attackerID, int _victimID, float _damages, float _health, Vector3 _direction)
        {
            if (entities.TryGetValue(_victimID, out Tuple<GameObject, IDamageable> val))
            {
                if (entities.ContainsKey(_attackerID) || _attackerID == ID.ZONE_ID)
                {
                    bool isSelfInflicted = (ID.GetEntityType(_attackerID) == ID.EntityType.Player || _attackerID == ID.ZONE_ID);
                    
                    switch(ID.GetEntityType(_victimID))
                    {
                        case ID.EntityType.Player:
                            // The damage taken is the gap between local health and the server's
                            // value, so local health ends up at the server's value. Example: local
                            // 100 and server 70 give 30 taken.
                            float taken = val.Item2.GetHealth() - _health;
                            val.Item2.TakeDamage(taken, _direction, _attackerID, false, isSelfInflicted, false);
                        break;

                        case ID.EntityType.Ennemy1:
                        case ID.EntityType.Ennemy2:
                        case ID.EntityType.Ennemy3:
                            if (val.Item1.TryGetComponent<Enemy_Object>(out Enemy_Object _enemy))
                            {
                                // The health is set straight from the server's value and not
                                // passed through TakeDamage.
                                _enemy.SetHealthAmount(_health);

                                if(_health <= 0.0f)
                                {
                                    _enemy.PlayDieEffect();
                                    // Recording the death lets UpdateEnemies skip this ID even
                                    // though it is no longer in entities.
                                    deadEntities.Add(_victimID);

                                    // only remove it, not KILL. because it causes xp problems with the server
                                    // kill subscribes an XP upgrade
                                    entities.Remove(_victimID);
                                }
                            }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Client-side kill handling. The local player takes damage equal to all its current
        /// health. Another player who is dead for good is removed and destroyed. A death for good
        /// is recorded in the model and may end the game.
        /// </summary>
        public void UpdateKill(int _victimID, int _victimDamageableID, int _attackerDamageableID, int _clientID = -1)
        {
            bool isKilled = false;
            // Counts as self-inflicted when the attacker is a player or the zone; this flag goes
            // into TakeDamage.
            bool isSelfInflicted = (ID.GetEntityType(_attackerDamageableID) == ID.EntityType.Player || _attackerDamageableID == ID.ZONE_ID);

            Debug.Log("updating kill");

            if (entities.ContainsKey(_victimDamageableID))
            {
                if (client.TryGet(out GameObject go) && go == entities[_victimDamageableID].Item1)
                {
                    var health = entities[_victimDamageableID].Item2;
                    var _taken = health.GetHealth();
                    // Damage equal to the current health brings the local player to zero.
                    entities[_victimDamageableID].Item2.TakeDamage(_taken, Vector3.zero, 0, false, isSelfInflicted, false);

                    // Final when the victim's health says so: a player's or the zone's kill, or a bot's once respawn is off.
                    if (((Player_Health)health).IsReallyDead())
                    {
                        Debug.Log("Death client.");
                        isKilled = true;
                    }
                    else
                    {
                        Debug.Log("Respawn client.");
                    }
                }
                else if (entities.ContainsKey(_victimDamageableID) && entities[_victimDamageableID].Item1.transform.Find("Player").TryGetComponent<PlayerObject>(out PlayerObject otherPlayer))
                {
                    // A remote player who is not dead for good stays in both tables, so that
                    // player can respawn.
                    if (((Player_Health)entities[_victimDamageableID].Item2).IsReallyDead())
                    {
                        // The entity entry goes first, then the object and the players entry,
                        // which are found by player ID.
                        entities.Remove(_victimDamageableID);
                        Destroy(players[otherPlayer.GetID()].gameObject);
                        players.Remove(otherPlayer.GetID());
                        isKilled = true;
                        Debug.Log("Death other.");
                    }
                    else
                    {
                        Debug.Log("Respawn other player.");
                    }
                }
            }

            if (isKilled)
            {
                Debug.Log("PLAYER IS REALLY DEAD");
                // Recorded only for deaths for good; respawns leave the model unchanged.
                lobbyData.KillPlayer(_victimID, _victimDamageableID, _attackerDamageableID);

                // The local player is not in players: it counts while it is not dead for good.
                if (players.Count + (client.TryGet(out GameObject self) && !self.GetComponentInChildren<Player_Health>(true).IsReallyDead() ? 1 : 0) <= 1)
                {
                    // Example: one remote player plus the local player still alive make 2, so the
                    // game goes on; when that remote player dies, 0 + 1 = 1 and the lobby ends.
                    // Resetting counter gives END its full ten seconds.
                    lobbyData.ChangeState(Lobby.LobbyState.END);
                    counter = 0f;
                    Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, lobbyData.GetTag(), "Only one player is still standing. Ending the game.");
                }
            }
        }

        /// <summary>
        /// Reads a snapshot with an int count, then for each enemy: an ID, position (3 floats),
        /// rotation (4 floats), maximum health, buffed flag, animation-changed flag and animation
        /// name. An unknown enemy that has not died here is created first; then its position,
        /// rotation and animation are applied.
        /// </summary>
        public void UpdateEnemies(NetPacketReader _data)
        {
            int count = _data.GetInt();
            for (int c = 0; c < count; c++)
            {
                // get ID back
                int enemy_ID = _data.GetInt();

                // Entries whose ID does not pass CheckEntityID are not applied.
                if (ID.CheckEntityID(enemy_ID, false))
                {
                    // get data
                    float pos_x = _data.GetFloat();
                    float pos_y = _data.GetFloat();
                    float pos_z = _data.GetFloat();
                    float rot_x = _data.GetFloat();
                    float rot_y = _data.GetFloat();
                    float rot_z = _data.GetFloat();
                    float rot_w = _data.GetFloat();
                    float health = _data.GetFloat();
                    bool isBuffed = _data.GetBool();
                    bool isAnimChanged = _data.GetBool();
                    string newAnim = _data.GetString();

                    // A dead ID is never created again, even if the server still lists it.
                    if (!entities.ContainsKey(enemy_ID) && !deadEntities.Contains(enemy_ID))
                    {
                        GameObject newEnemy;
                        Enemy.EnemyTypes type;

                        switch(ID.GetEntityType(enemy_ID))
                        {
                            case ID.EntityType.Ennemy2:
                                newEnemy = Instantiate(prefabEnemy2_DIST, transform);
                                type = Enemy.EnemyTypes.DIST;
                                break;

                            case ID.EntityType.Ennemy3:
                                newEnemy = Instantiate(prefabEnemy3_FLY, transform);
                                type = Enemy.EnemyTypes.FLY;
                                break;

                            case ID.EntityType.Ennemy1:
                            // Any type not matched above falls back to the CAC prefab.
                            default:
                                newEnemy = Instantiate(prefabEnemy1_CAC, transform);
                                type = Enemy.EnemyTypes.CAC;
                                break;
                        }

                        // Client-side enemies have no IDamageable; UpdateHit reaches their health
                        // through Enemy_Object instead.
                        entities.Add(enemy_ID, new Tuple<GameObject, IDamageable>(newEnemy, null));

                        if (newEnemy.TryGetComponent<Enemy_Object>(out Enemy_Object _enemy))
                        {
                            // The snapshot's health field carries the server's maximum health,
                            // because SendEnemiesSnapshot writes GetMaximumHealth.
                            _enemy.SetHealthMaxAmount(health);
                            if(isBuffed)
                                _enemy.SetBuffed(type, 1.5f);
                        }
                    }

                    // Applies to enemies created just now as well as to known ones.
                    if (entities.ContainsKey(enemy_ID) && entities[enemy_ID].Item1.TryGetComponent<Enemy_Object>(out Enemy_Object enemy) && !deadEntities.Contains(enemy_ID))
                    {
                        Vector3 position = new Vector3(pos_x, pos_y, pos_z);
                        // Position is corrected only when the gap is over 0.25 units; smaller gaps
                        // leave the enemy where it is.
                        if ((position - enemy.transform.position).magnitude > 0.25f)
                        {
                            enemy.SetPosition(position);
                        }

                        // Rotation is always taken from the server, with no threshold.
                        enemy.SetRotation(new Quaternion(rot_x, rot_y, rot_z, rot_w));
                        
                        if(isAnimChanged)
                            enemy.PlayAnimByName(newAnim);
                    }
                }
                
            }
        }

        /// <summary>
        /// The reader is not used; the packet only marks the sender ready, which
        /// CheckIfPlayersAreReady then sees.
        /// </summary>
        public void HandlePlayerReady(Player _player, NetPacketReader _reader)
        {
            lobbyData.SetPlayerReady(_player.GetID(), true);
        }

        /// <summary>
        /// Reads an input frame and hands it to the sender's player object. Packets from a player
        /// with no spawned object are dropped without reading their fields.
        /// </summary>
        public void HandlePlayerInputs(Player _player, NetPacketReader _reader)
        {
            // log
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.LOW, $"{LOBBY_PREFIX}_{lobbyData.GetID()}", ClientPacketType.SendInGameInputs, _reader);

            if(players.ContainsKey(_player.GetID()))
            {
                InputsData inputs = new InputsData();
                // The fields must be read in exactly the order the client wrote them; one field
                // out of place shifts every later value.
                inputs.x = _reader.GetFloat();
                inputs.z = _reader.GetFloat();
                inputs.hasJump = _reader.GetBool();
                inputs.isJumping = _reader.GetBool();
                inputs.isGrounded = _reader.GetBool();

                inputs.hasDash = _reader.GetBool();
                inputs.isDashing = _reader.GetBool();
                inputs.hasRun = _reader.GetBool();
                inputs.isRunning = _reader.GetBool();
                inputs.hasCrouch = _reader.GetBool();
                inputs.isCrouching = _reader.GetBool();

                inputs.xView = _reader.GetFloat();
                inputs.yView = _reader.GetFloat();

                inputs.yaw = _reader.GetFloat();
                inputs.pitch = _reader.GetFloat();

                inputs.time = _reader.GetFloat();
                inputs.deltaTime = _reader.GetFloat();

                // The buffer index comes back to clients in SendInGameSnapshot as the last input
                // used.
                inputs.bufferIndex = _reader.GetInt();

                players[_player.GetID()].SetInputs(inputs);
            }
        }

        /// <summary>
        /// Reads a shot start point and direction, three floats each, and fires the sender's weapon
        /// on the server.
        /// </summary>
        public void HandlePlayerShoot(Player _player, NetPacketReader _reader)
        {
            // log
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.MEDIUM, $"{LOBBY_PREFIX}_{lobbyData.GetID()}", ClientPacketType.SendShoot, _reader);

            // data
            float start_x = _reader.GetFloat();
            float start_y = _reader.GetFloat();
            float start_z = _reader.GetFloat();
            float dir_x = _reader.GetFloat();
            float dir_y = _reader.GetFloat();
            float dir_z = _reader.GetFloat();

            players[_player.GetID()].Shoot(new Vector3(start_x, start_y, start_z), new Vector3(dir_x, dir_y, dir_z));
        }

        /// <summary>
        /// Applies zone damage reported by the client to the sender's player; NaN or negative
        /// amounts are rejected.
        /// </summary>
        public void HandleZoneDamages(Player _player, NetPacketReader _reader)
        {
            Logs.WritePacketReception(Logs.IMPORTANCE_LEVEL.HIGH, this.lobbyData.GetTag(), ClientPacketType.GetZoneDamages, _reader);
            float _damages = _reader.GetFloat();
            if (float.IsNaN(_damages) || _damages < 0.0f)
                return;
            players[_player.GetID()].GetHealth().GetHealth();
            // Uses ZONE_ID as the attacker, so hits and kills from the zone can be told apart from
            // player attacks.
            players[_player.GetID()].GetHealth().TakeDamage(_damages, Vector3.zero, ID.ZONE_ID, true, true);
        }

        /// <summary>
        /// Sends a chat line on to the whole lobby with the sender's ID and nickname and the lobby
        /// ID; the client's timestamp is passed on unchanged.
        /// </summary>
        public void HandleChat(Player _player, NetPacketReader _reader)
        {
            // data
            string message = _reader.GetString();
            long timestamp = _reader.GetLong();

            // packet itself
            NetDataWriter writer = new NetDataWriter();
            writer.Put((byte)ServerPacketType.ChatSent);
            writer.Put(_player.GetID());
            writer.Put(lobbyData.GetID());
            writer.Put(_player.GetNickname());
            writer.Put(message);
            writer.Put(timestamp);
            // Reliable unordered delivery: every message arrives, but not necessarily in order.
            lobbyData.SendPacket(writer, DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, lobbyData.GetTag(), ServerPacketType.ChatSent, writer);
        }

        #endregion




        #region SendingData

        /// <summary>
        /// Broadcasts every entry in players without reliable delivery; losing one is acceptable
        /// because a new snapshot goes out each frame in GAME. Nothing is sent when there are no
        /// players.
        /// </summary>
        public void SendInGameSnapshot()
        {
            if (players.Count > 0)
            {
                NetDataWriter _data = new NetDataWriter();
                _data.Put((byte)ServerPacketType.SendInGameSnapshot);
                // Each entry holds an int ID, six floats for position and velocity, two for view,
                // an int state and an int buffer index, read back in UpdatePlayerMovements'
                // caller.
                _data.Put(players.Count);

                foreach (var player in players.Values)
                {
                    // get position and velocity
                    Vector3 position = player.GetPosition();
                    Vector3 velocity = player.GetVelocity();
                    Vector2 view = player.GetViewRotation();
                    InputsData lastInputUsed = player.GetLastInputs();
                    Player_Movement.playerState playerState = player.GetPlayerMovementState();

                    // pack data
                    _data.Put(player.GetID());

                    _data.Put(position.x);
                    _data.Put(position.y);
                    _data.Put(position.z);

                    _data.Put(velocity.x);
                    _data.Put(velocity.y);
                    _data.Put(velocity.z);

                    _data.Put(view.x);
                    _data.Put(view.y);
                    _data.Put((int)playerState);

                    // The last input index applied on the server lets the client match this state
                    // against its own buffered inputs.
                    _data.Put(lastInputUsed.bufferIndex);
                }

                // send data
                lobbyData.SendPacket(_data, DeliveryMethod.Unreliable);
                Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.LOW, this.lobbyData.GetTag(), ServerPacketType.SendInGameSnapshot, _data);
            }
        }

        /// <summary>
        /// Sends enemy state in batches of at most ten per packet, each headed by the packet type
        /// and a count patched in afterwards. Example: 23 enemies go out as packets of 10, 10 and
        /// 3. Enemies whose health is at or below zero are sent one last time, then dropped.
        /// </summary>
        public void SendEnemiesSnapshot()
        {
            if(players.Count > 0)
            {
                NetDataWriter writer = new NetDataWriter();
                writer.Put((byte)ServerPacketType.SendEnemiesSnapshot);

                // count placeholder
                int count_pos = writer.Length;
                // Four bytes are reserved as an int; their value is overwritten below with the
                // real count.
                writer.Put(ID.ZONE_ID);

                // ENEMIES
                // count placeholder and supposed number

                int count = 0;
                List<int> deadIDs = new List<int>();
                // Entities are removed only after this loop, since a Dictionary cannot be changed
                // while it is enumerated.
                foreach(KeyValuePair<int, Tuple<GameObject, IDamageable>> entity in entities)
                {
                    int id = entity.Key;
                    // Skips players, entries whose ID does not pass CheckEntityID, and entries
                    // with no GameObject; the rest must carry an Enemy component.
                    if (ID.CheckEntityID(id, false) &&
                        ID.GetEntityType(id) != ID.EntityType.Player &&
                        entity.Value.Item1 != null)
                    {
                        count++;
                        // get data
                        Vector3 position = entity.Value.Item1.transform.position;
                        Quaternion rotation = entity.Value.Item1.transform.rotation;
                        bool buffed = entity.Value.Item1.GetComponent<Enemy>().IsBuffed();
                        bool animationChanged = entity.Value.Item1.GetComponent<Enemy>().DidAnimChange(out string animationName);

                        // put in the writer
                        writer.Put(id);
                        writer.Put(position.x);
                        writer.Put(position.y);
                        writer.Put(position.z);
                        writer.Put(rotation.x);
                        writer.Put(rotation.y);
                        writer.Put(rotation.z);
                        writer.Put(rotation.w);
                        // The maximum health is sent, and UpdateEnemies uses it as the enemy's
                        // maximum health.
                        writer.Put(entity.Value.Item2.GetMaximumHealth());
                        writer.Put(buffed);
                        writer.Put(animationChanged);
                        writer.Put(animationName);
                        if (entity.Value.Item2.GetHealth() <= 0.0f)
                            deadIDs.Add(id);

                        if(count >= 10)
                        {
                            // Writes count into the reserved int, lowest byte first. Example: 10
                            // gives the bytes 10, 0, 0, 0.
                            writer.Data[count_pos + 0] = (byte)(count);
                            writer.Data[count_pos + 1] = (byte)(count >> 8);
                            writer.Data[count_pos + 2] = (byte)(count >> 16);
                            writer.Data[count_pos + 3] = (byte)(count >> 24);
                            lobbyData.SendPacket(writer, DeliveryMethod.Sequenced);

                            // The writer is reset to start a fresh packet, again with a type byte
                            // and a count placeholder.
                            writer.Reset();
                            writer.Put((byte)ServerPacketType.SendEnemiesSnapshot);
                            count_pos = writer.Length;
                            writer.Put(ID.ZONE_ID);
                            count = 0;
                        }
                    }
                }

                // Sends the last partial batch; when the total is an exact multiple of ten,
                // nothing more is sent.
                if (count > 0)
                {
                    writer.Data[count_pos + 0] = (byte)(count);
                    writer.Data[count_pos + 1] = (byte)(count >> 8);
                    writer.Data[count_pos + 2] = (byte)(count >> 16);
                    writer.Data[count_pos + 3] = (byte)(count >> 24);
                    lobbyData.SendPacket(writer, DeliveryMethod.Sequenced);
                }

                Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.LOW, this.lobbyData.GetTag(), ServerPacketType.SendEnemiesSnapshot, writer);

                foreach(int dead in deadIDs)
                {
                    entities.Remove(dead);
                }
            }
        }

        /// <summary>
        /// Broadcasts a hit (attacker, victim, damage, remaining health, direction) to the lobby,
        /// except to _skipID; nothing is sent when there are no players.
        /// </summary>
        public void SendDamages(int _attackerID, int _victimID, float _damages, float _health, Vector3 _dir, int _skipID = -1)
        {
            if(players.Count > 0)
            {
                NetDataWriter writer = new NetDataWriter();
                writer.Put((byte)ServerPacketType.BroadcastHit);

                writer.Put(_attackerID);
                writer.Put(_victimID);
                writer.Put(_damages);
                writer.Put(_health);
                writer.Put(_dir.x);
                writer.Put(_dir.y);
                writer.Put(_dir.z);

                lobbyData.SendPacket(writer, DeliveryMethod.ReliableUnordered, _skipID);
                Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, this.lobbyData.GetTag(), ServerPacketType.BroadcastHit, writer);
            }
        }

        /// <summary>
        /// Broadcasts a kill only when the victim is a registered player entity; it sends the
        /// victim's player ID, victim entity ID and killer ID. When the killer is also a registered
        /// player entity, an elimination alert follows with the victim's colour name.
        /// </summary>
        public void SendDeath(int _victimID, int _killerID)
        {
            bool isVictimPlayer = ID.CheckID(_victimID, false) && ID.GetEntityType(_victimID) == ID.EntityType.Player && entities.ContainsKey(_victimID);
            bool isKillerPlayer = ID.CheckID(_killerID, false) && ID.GetEntityType(_killerID) == ID.EntityType.Player && entities.ContainsKey(_killerID);

            // The victim's "Player" child supplies the player ID and data that the packet and the
            // alert need.
            if (isVictimPlayer && entities[_victimID].Item1.transform.Find("Player").TryGetComponent<PlayerObject>(out PlayerObject playerObject))
            {
                NetDataWriter writer = new NetDataWriter();
                writer.Put((byte)ServerPacketType.BroadcastKill);
                writer.Put(playerObject.GetID());
                writer.Put(_victimID);
                writer.Put(_killerID);

                lobbyData.SendPacket(writer, DeliveryMethod.ReliableUnordered);
                Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, this.lobbyData.GetTag(), ServerPacketType.BroadcastKill, writer);

                if (isKillerPlayer)
                {
                    Player victim = playerObject.GetData();
                    int colourIndex = victim.GetColourIndex();
                    string victimNickname = victim.GetNickname();
                    string killerNickname = "Unknown";

                    if (_killerID == ID.ZONE_ID)
                    {
                        killerNickname = "The ZONE";
                    }
                    else if (entities[_killerID].Item1.transform.Find("Player").TryGetComponent<PlayerObject>(out PlayerObject player))
                    {
                        killerNickname = player.GetData().GetNickname();
                    }

                    string colourName = lobbyData.GetColours()[colourIndex].Item2;
                    string hexColour = ColorUtility.ToHtmlStringRGB(lobbyData.GetColours()[colourIndex].Item1);

                    // The header and the chat line go out as separate strings, read by the
                    // receiver as type, header, chat.
                    SendAlert("KILL", $"<u>{victimNickname}</u> was eliminated.\\nThey were <u>{colourName}</u>.", $"{victimNickname} was eliminated by {killerNickname}.");
                }
            }
        }

        /// <summary>
        /// Sends a typed alert with a header and a chat line to the whole lobby over reliable
        /// delivery.
        /// </summary>
        private void SendAlert(string _type, string _header, string _chat)
        {
            NetDataWriter writer = new NetDataWriter();
            writer.Put((byte)ServerPacketType.Alert);

            writer.Put(_type);
            writer.Put(_header);
            writer.Put(_chat);

            lobbyData.SendPacket(writer, DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, lobbyData.GetTag(), ServerPacketType.Alert, writer);
        }

        #endregion

        #region Getters

        public Lobby GetData() 
        {
            return lobbyData;
        }

        /// <summary>
        /// Returns "-1" before SetData has run.
        /// </summary>
        public string GetID()
        {
            if (lobbyData != null)
                return lobbyData.GetID();

            return "-1";
        }

        public void SetPositionAndRotation(Vector3 _pos, Quaternion _rot)
        {
            transform.SetPositionAndRotation(_pos, _rot);
        }

        /// <summary>
        /// Stacks lobbies vertically by numeric ID: ID "0" goes to y=100 and "3" to y=400. A
        /// non-numeric ID leaves the transform as it is.
        /// </summary>
        public void SetPositionAndRotationFromID(string _id)
        {
            if (int.TryParse(_id, out int id))
            {
                Vector3 position = new Vector3(0, (id+1) * 100f, 0);
                Quaternion rotation = new Quaternion(0f, 0f, 0f, 1f);
                SetPositionAndRotation(position, rotation);
            }
        }

        public Vector3 GetWorldPosition()
        {
            return transform.position;
        }

        public Quaternion GetWorldRotation()
        {
            return transform.rotation;
        }

        /// <summary>
        /// Returns null on the server or before SpawnClient has run.
        /// </summary>
        public GameObject GetClientObject()
        {
            if (client.TryGet(out GameObject go))
                return go;

            return null;
        }

        /// <summary>
        /// Returns the live table, so changes a caller makes affect this lobby.
        /// </summary>
        public Dictionary<int, Tuple<GameObject, IDamageable>> GetEntities()
        {
            return entities;
        }

        /// <summary>
        /// Returns a new list, so the caller can change it without affecting players.
        /// </summary>
        public List<PlayerObject> GetPlayerObjects()
        {
            return players.Values.ToList();
        }

        #endregion
    }
}
