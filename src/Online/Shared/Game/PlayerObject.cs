/*
 * Links a Player data object to the Unity components on a player's game object and relays their
 * changes over the network. Start hands the loaded stats to movement and health and hooks stat and
 * XP events, SetData hooks settings changes and applies the settings and colour already stored,
 * and OnDestroy removes those hooks. The stat, XP and shot packets are sent only once
 * SetCurrentLobby has set a lobby. On the server, SetInputs drives movement and Shoot fires the
 * weapon and broadcasts the result. SetData must come before anything that reads the player's ID.
 */
using System.Collections.Generic;
using UnityEngine;
using LiteNetLib.Utils;
using Online.Shared.Utils;
using Online.Shared.Networking;

namespace Online.Shared.Game
{
    /// <summary>
    /// This script has to be attached to a player's gameobject.
    /// 
    /// It contains the player object for the server and the new parented camera for the client and the server.
    /// </summary>
    public class PlayerObject : MonoBehaviour
    {
        private Player playerData;
        private LobbyObject currentLobby;
        private string logsTag;

        // Components
        [Header("Player components")]
        [SerializeField]
        private Player_Movement movement;
        [SerializeField]
        private PlayerStats stats;
        [SerializeField]
        private Player_Health health;
        [SerializeField]
        private Ranged_Weapon_Online weapon;
        [Space]
        [SerializeField]
        private BillboardText nickname;
        [Space]
        [SerializeField]
        private Renderer model;

        private GameObject parentObj;

        // For the server
        private InputsData lastInputs;

        #region Unity
        /// <summary>
        /// Runs once when Unity starts this component; it does not depend on SetData having been
        /// called.
        /// </summary>
        private void Start()
        {
            // For logs
            this.logsTag = "PLAYER";

            // If any of the three components is unassigned, none of the stat wiring or event hooks
            // is set up.
            if (movement != null && stats != null && health != null)
            {
                // Stats are loaded before being passed on, so movement and health receive the
                // loaded values.
                stats.LoadStats();

                movement.SetStats(stats);
                health.SetStats(stats);
                stats.onStatModified += SendUpdateStat;

                // The level component is optional; XP updates are only relayed when it exists,
                // using Unity's object-to-bool check.
                if (stats.GetLevel())
                    stats.GetLevel().OnXPChanged += SendUpdateXP;
            }
        }

        private void OnDestroy()
        {
            // The player's data outlives this object (it stays in its lobby).
            if (playerData != null)
                playerData.onSettingsChange -= ChangeSettings;
            // Removes the same handlers Start added, so the stats component does not keep calling
            // into a destroyed object.
            if (stats != null)
            {
                stats.onStatModified -= SendUpdateStat;
                if (stats.GetLevel())
                    stats.GetLevel().OnXPChanged -= SendUpdateXP;
            }
        }
        #endregion


        #region Player Object

        /// <summary>
        /// Sets the player object's data.
        /// </summary>
        /// <param name="_player"></param>
        public void SetData(Player _player)
        {
            this.playerData = _player;
            // The handler is subscribed before the stored settings are replayed, so later changes
            // and the initial load go through the same ChangeSettings path.
            playerData.onSettingsChange += ChangeSettings;
            // Runs before logsTag is rebuilt, so its log lines still carry the previous tag; the
            // new tag for ID 7 would be "PLAYER_7".
            LoadSettingsFromData(playerData);

            // For logs
            this.logsTag = string.Format("{0}_{1}", "PLAYER", playerData.GetID());

            // Set nickname :
            nickname.SetText(playerData.GetNickname());
        }

        /// <summary>
        /// Changes one of the player settings.
        /// </summary>
        /// <param name="_settings"></param>
        /// <param name="_value"></param>
        private void ChangeSettings(string _settings, object _value)
        {
            // Only the "sensitivity" key is acted on; any other key is just logged. Its value must
            // be a boxed float, since unboxing a boxed int or double to float throws.
            if (_settings == "sensitivity")
            {
                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, logsTag, "Updated player's sensitivity to {0}", new object[] { (float)_value });

                movement.SetSensitivity((float)_value);
            }
            else
                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, logsTag, "The settings' key '{0}' was not found.", new object[] { _settings });
        }
        
        /// <summary>
        /// Loads the settings from the player's data
        /// </summary>
        /// <param name="_data"></param>
        private void LoadSettingsFromData(Player _data)
        {
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, logsTag, "Loading player's settings...");
            foreach (KeyValuePair<string, object> setting in _data.GetSettings())
            {
                ChangeSettings(setting.Key, setting.Value);
            }

            // The colour is kept apart from the settings dictionary, so it has to be applied
            // separately after the settings.
            UpdateColour(playerData.GetColour());
        }

        private void UpdateColour(Color _colour)
        {
            // Looks up a direct child named "Player_Model" by name and recolours it through its
            // PlayerMeshSwapper.
            transform.Find("Player_Model").GetComponent<PlayerMeshSwapper>().meshColor = _colour;

            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, logsTag, "Updating model's colour to ({0:0.00}, {1:0.00}, {2:0.00})", new object[] { _colour.r, _colour.g, _colour.b });
        }


        #region Networking
        private void SendUpdateStat(StatType _type, StatModifier _modifier)
        {
            if (currentLobby)
            {
                // Packet layout: type byte, player ID, stat type as int, modifier value, modifier
                // type as int. The reader must use the same order.
                NetDataWriter _dataPacket = new NetDataWriter();
                _dataPacket.Put((byte)ServerPacketType.UpdateStat);
                _dataPacket.Put(playerData.GetID());
                _dataPacket.Put((int)_type);
                _dataPacket.Put(_modifier.value);
                _dataPacket.Put((int)_modifier.type);

                // Skips the player's own client, as BroadcastShot skips the shooter's: its level-ups are
                // counted there when its XP arrives.
                currentLobby.GetData().SendPacket(_dataPacket, LiteNetLib.DeliveryMethod.ReliableUnordered, playerData.GetID());
                Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, logsTag, ServerPacketType.UpdateStat, _dataPacket);
            }
        }
        private void SendUpdateXP(float _currentXP, float _neededXP, float _amount)
        {
            if (currentLobby)
            {
                NetDataWriter _dataPacket = new NetDataWriter();
                // Only the gained amount is sent after the type and player ID; the current and
                // needed XP are not included.
                _dataPacket.Put((byte)ServerPacketType.UpdateXP);
                _dataPacket.Put(playerData.GetID());
                _dataPacket.Put(_amount);

                // Passes -1 where UpdateStat passes the player's ID, so the player's own client is
                // not skipped and receives the XP it uses to count level-ups.
                currentLobby.GetData().SendPacket(_dataPacket, LiteNetLib.DeliveryMethod.ReliableUnordered, -1);
                Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, logsTag, ServerPacketType.UpdateXP, _dataPacket);
            }
        }

        private void BroadcastShot(Vector3 _startPos, Vector3 _dir, Vector3 _hitPos, int _shooterID)
        {
            if (currentLobby)
            {
                // Layout: type byte, shooter ID, then nine floats as start position, direction and
                // hit position, each in x, y, z order.
                NetDataWriter _dataPacket = new NetDataWriter();
                _dataPacket.Put((byte)ServerPacketType.BroadcastShot);
                _dataPacket.Put(_shooterID);

                _dataPacket.Put(_startPos.x);
                _dataPacket.Put(_startPos.y);
                _dataPacket.Put(_startPos.z);
                _dataPacket.Put(_dir.x);
                _dataPacket.Put(_dir.y);
                _dataPacket.Put(_dir.z);

                _dataPacket.Put(_hitPos.x);
                _dataPacket.Put(_hitPos.y);
                _dataPacket.Put(_hitPos.z);

                // The shooter's ID goes in the exclusion slot, so every other client in the lobby
                // receives the shot.
                currentLobby.GetData().SendPacket(_dataPacket, LiteNetLib.DeliveryMethod.ReliableUnordered, _shooterID);
                Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.MEDIUM, logsTag, ServerPacketType.BroadcastShot, _dataPacket);
            }
        }
        #endregion


        #region For Server Only
        public void SetInputs(InputsData _inputs)
        {
            // The view is rotated from the input's yaw and pitch before movement processes the
            // same inputs. The inputs are then kept for GetLastInputs.
            movement.RotateCamera(_inputs.yaw, _inputs.pitch);
            movement.ManageInputs(_inputs);
            lastInputs = _inputs;
        }


        /// <summary>
        /// Shoot on target depending on the given position and direction.
        /// </summary>
        /// <param name="_pos">The position of the 'basic' shooter (for the camera, it will be Camera.position)</param>
        /// <param name="_dir">The direction of the 'basic' shooter (for the camera, it will be Camera.direction)</param>
        public void Shoot(Vector3 _pos, Vector3 _dir)
        {
            // The weapon resolves the hit on the server and reports where it landed, which entity
            // it hit and how much damage it did through its out values.
            weapon.ServerPerformShoot(_pos,
                _dir, 
                out Vector3 _hitPos,
                out int _hitEntityID,
                out float _damages);

            // Send to players : 
            BroadcastShot(_pos, _dir, _hitPos, GetID());

            #region Logs
            // The damage line is logged only for an ID that passes the entity check and is
            // registered in the lobby; Item1 supplies the name and Item2 the remaining health.
            if (ID.CheckEntityID(_hitEntityID, false) && currentLobby.GetEntities().ContainsKey(_hitEntityID))
            {
                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, logsTag,
                    "{0} has done {1} damages to {2}, that now has {3}hp.",
                    new object[] { transform.gameObject.name, _damages,
                        currentLobby.GetEntities()[_hitEntityID].Item1.name,
                        currentLobby.GetEntities()[_hitEntityID].Item2.GetHealth()
                    });
            }
            #endregion
        }
        #endregion


        #region Reading
        /// <summary>
        /// Reads through playerData, so SetData must have been called first.
        /// </summary>
        public int GetID()
        {
            return playerData.GetID();
        }
        public Player GetData()
        {
            return playerData;
        }


        public void SetCurrentLobby(LobbyObject _lobby)
        {
            currentLobby = _lobby;
        }
        public LobbyObject GetCurrentLobby()
        {
            return currentLobby;
        }


        public Vector3 GetPosition()
        {
            // Reads the movement component's transform rather than this object's, so the two may
            // differ if movement sits on a child.
            return movement.transform.position;
        }
        public Vector3 GetVelocity()
        {
            return movement.GetVelocity();
        }
        public Vector2 GetViewRotation()
        {
            return movement.GetViewRotation();
        }

        public Player_Movement.playerState GetPlayerMovementState()
        {
            return movement.GetPlayerState();
        }
        public InputsData GetLastInputs()
        {
            return lastInputs;
        }
        #endregion

        /// <summary>
        /// Only stores the reference; the transform hierarchy is left unchanged.
        /// </summary>
        public void SetParent(GameObject _parent)
        { parentObj = _parent; }
        public GameObject GetParent()
        { return parentObj; }


        public Player_Health GetHealth()
        {
            return health;
        }
        public Ranged_Weapon_Online GetWeapon()
        {
            return weapon;
        }
        #endregion
    }
}
