using LiteNetLib;
using System.Collections.Generic;
using UnityEngine;

namespace Online.Shared.Game
{
    /// <summary>
    /// Represents a player using the game.
    /// Used in a lobby. Should not be destroyed until its lobby is also destroyed.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Used by both constructors when no nickname is passed.
        /// </summary>
        private const string DEFAULT_NICKNAME = "UNKNOWN_PLAYER";
        private NetPeer peer;
        private int id;
        private string nickname;
        /// <summary>
        /// Stays at the default Color (all components 0) until SetColour is called.
        /// </summary>
        private Color colour;
        /// <summary>
        /// Kept apart from the colour. Setting it never changes the colour and never raises
        /// onColourChange.
        /// </summary>
        private int colourIndex;
        private Dictionary<string, object> settings;
        /// <summary> <([string] settingsKey, [object] value)> </summary>
        public System.Action<string, object> onSettingsChange;
        public System.Action<Color> onColourChange;
        /// <summary>
        /// Null until one of the SetLobby overloads is called.
        /// </summary>
        private string currentLobbyID;

        /// <summary>
        /// Create a new player data.
        /// </summary>
        /// <param name="_id">The player data's ID.</param>
        /// <param name="_nickname">The player nickname.</param>
        public Player(int _id, string _nickname = DEFAULT_NICKNAME)
        {
            // A player built this way has no connection, so GetPeer returns null for it.
            this.peer = null;
            this.id = _id;
            this.nickname = _nickname;
            this.settings = new Dictionary<string, object>();
        }

        /// <summary>
        /// Create a new player data.
        /// </summary>
        /// <param name="_peer">The player's connexion to the server. (NetPeer = a LiteNetLib variable)</param>
        /// <param name="_id">The player data's ID.</param>
        /// <param name="_nickname">The player nickname.</param>
        public Player(NetPeer _peer, int _id, string _nickname = DEFAULT_NICKNAME)
        {
            this.peer = _peer;
            this.id = _id;
            this.nickname = _nickname;
            this.settings = new Dictionary<string, object>();
        }

        #region Connection
        /// <summary>
        /// Get the player's connexion.
        /// </summary>
        /// <returns>[NetPeer]<br></br>
        /// Returns the player's connexion to the server. (NetPeer = a LiteNetLib variable)</returns>
        public NetPeer GetPeer()
        {
            return peer;
        }
        #endregion

        #region Player Data
        /// <summary>
        /// Get the player's ID.
        /// </summary>
        /// <returns>[int]<br></br>
        /// Returns the player's ID.</returns>
        public int GetID()
        {
            return id;
        }
        #endregion

        #region Nickname/Username
        /// <summary>
        /// Set the player's nickname.
        /// </summary>
        /// <param name="_nickname">The new player's nickname to set.</param>
        public void SetNickname(string _nickname)
        {
            nickname = _nickname;
        }

        /// <summary>
        /// Get the player's nickname.
        /// </summary>
        /// <returns>[string]<br></br>
        /// Returns the player's nickname.</returns>
        public string GetNickname()
        {
            return nickname;
        }
        #endregion

        #region Lobby
        /// <summary>
        /// Set the player's lobby ID.
        /// </summary>
        /// <param name="_lobby">The lobby's reference.</param>
        public void SetLobby(Lobby _lobby)
        {
            // Reads the ID from the lobby, so a null lobby throws here. The string overload
            // accepts null.
            this.currentLobbyID = _lobby.GetID();
        }
        /// <summary>
        /// Set the player's lobby ID.
        /// </summary>
        /// <param name="_lobbyID">The lobby ID.</param>
        public void SetLobby(string _lobbyID)
        {
            this.currentLobbyID = _lobbyID;
        }

        /// <summary>
        /// Get the player's lobby ID.
        /// </summary>
        /// <returns>[string]<br></br>
        /// Returns the player's lobby ID.</returns>
        public string GetLobbyID()
        {
            return currentLobbyID;
        }
        #endregion

        #region Player Choices
        public Color GetColour()
        {
            return colour;
        }
        public void SetColour(Color _colour)
        {
            colour = _colour;

            // Fires on every call, even when the colour is unchanged.
            onColourChange?.Invoke(colour);
        }
        
        public int GetColourIndex()
        {
            return colourIndex;
        }
        public void SetColourIndex(int _index)
        {
            colourIndex = _index;
        }

        /// <summary>
        /// Get the player's settings
        /// </summary>
        /// <returns>[Dictionnary<string, object>]<br></br>
        /// Returns the player's settings.</returns>
        public Dictionary<string, object> GetSettings()
        {
            // Returns the live dictionary. Writing through it changes the settings without raising
            // onSettingsChange.
            return settings;
        }
        /// <summary>
        /// Set one of the player settings.
        /// </summary>
        /// <param name="_key">The key of the setting.</param>
        /// <param name="_value">The value</param>
        public void SetSettings(string _key, object _value)
        {
            // Overwrites an existing key instead of adding a duplicate. A null key throws before
            // any event fires.
            settings[_key] = _value;

            // Fires on every call, even if the value did not change. Handlers run in the order
            // they were subscribed.
            onSettingsChange?.Invoke(_key, settings[_key]);
        }
        #endregion
    }
}
