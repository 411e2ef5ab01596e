// The start: the online scene (connection, lobby list and creation, current lobby, colours, chat, ping).
using Online.Client;
using Online.Client.UI;
using Online.Shared.Game;
using UnityEngine;
using UnityEngine.Audio;
using static Host.Scenes;

namespace Host
{
    /// <summary>
    /// Builds the online scene in code by creating nodes under one canvas and handing each manager
    /// its parts through Set by field name, in place of wiring them in the editor.
    /// </summary>
    public static class OnlineScene
    {
        public const string Name = "Online";

        /// <summary>
        /// Builds everything in order: popups, network client, team colour manager, connection UI,
        /// lobby UI, chat, ping, in-game UI and pause menu. The two popups made first are shared by
        /// the client, server and lobby managers, so they must exist before those managers are
        /// given them.
        /// </summary>
        public static void Build()
        {
            var canvas = UI.Node("Canvas").transform;
            var success = Popup("SuccessPopup", canvas);
            var error = Popup("ErrorPopup", canvas);

            // The client gets the template from LobbyPrefab, while the lobby UI gets the one built
            // by LobbyRow, so the two lobby templates are separate objects.
            var client = new GameObject("NetworkClient").AddComponent<NetworkClient>();
            Set(client, "lobbyPrefab", LobbyPrefab());
            Set(client, "successManager", success);
            Set(client, "errorManager", error);
            // The manager is created only when no static instance is set, so building the scene
            // again does not add a second one.
            if (TeamColorManager.instance == null) new GameObject("TeamColorManager").AddComponent<TeamColorManager>();

            // Connection and nickname.
            var server = UI.Node("ServerUI", canvas).AddComponent<ServerUIManager>();
            var nicknamePanel = UI.Node("NicknamePanel", server.transform);
            var nickname = UI.Input("Nickname", nicknamePanel.transform);
            // Unlike the lobby buttons below, these three get their click handlers here, bound to
            // the server manager's methods.
            UI.Button("Connect", server.transform, server.ConnectToServer);
            UI.Button("Disconnect", server.transform, server.DisconnectFromServer);
            UI.Button("SetNickname", nicknamePanel.transform, server.UpdateNickname);
            Set(server, "nicknamePanel", nicknamePanel);
            Set(server, "nicknameInput", nickname);
            Set(server, "successManager", success);
            Set(server, "errorManager", error);

            // Lobbies.
            var lobbyUI = UI.Node("LobbyUI", canvas).AddComponent<LobbyUIManager>();
            // Short alias for the lobby UI root; the create, list and current-lobby panels,
            // background and player nodes all hang under it.
            var t = lobbyUI.transform;
            var create = UI.Node("CreatePanel", t);
            Set(lobbyUI, "lobbyCreationPanel", create);
            Set(lobbyUI, "lobbyNameInput", UI.Input("LobbyName", create.transform));
            Set(lobbyUI, "lobbyCapacityInput", UI.Input("LobbyCapacity", create.transform));
            // No click handler is passed, so whatever Create does on click depends on
            // LobbyUIManager, which receives the button itself.
            Set(lobbyUI, "createLobbyButton", UI.Button("Create", create.transform));
            var list = UI.Node("LobbyListPanel", t);
            Set(lobbyUI, "lobbyListPanel", list);
            Set(lobbyUI, "lobbyList", UI.Node("LobbyList", list.transform).transform);
            Set(lobbyUI, "requestLobbyListButton", UI.Button("Refresh", list.transform));
            Set(lobbyUI, "lobbyPrefab", LobbyRow());
            var current = UI.Node("CurrentLobbyPanel", t);
            Set(lobbyUI, "currentLobbyPanel", current);
            // The current lobby's name and capacity are given as input fields, the same kind as on
            // the creation panel.
            Set(lobbyUI, "lobbyName", UI.Input("CurrentLobbyName", current.transform));
            Set(lobbyUI, "lobbyCapacity", UI.Input("CurrentLobbyCapacity", current.transform));
            Set(lobbyUI, "startGameButton", UI.Button("Start", current.transform));
            Set(lobbyUI, "leaveLobbyButton", UI.Button("Leave", current.transform));
            Set(lobbyUI, "playerList", UI.Node("PlayerList", current.transform).transform);
            Set(lobbyUI, "playerUIPrefab", PlayerRow());
            // The colour selector sits under the current-lobby panel, so it shares that panel's
            // parent with the player list.
            Set(lobbyUI, "selector", ColourSelector(current.transform));
            Set(lobbyUI, "errorManager", error);
            Set(lobbyUI, "successManager", success);
            Set(lobbyUI, "background", UI.Node("Background", t));
            Set(lobbyUI, "player1", UI.Node("Player1", t));
            Set(lobbyUI, "player2", UI.Node("Player2", t));

            // Chat and ping.
            var chat = UI.Node("ChatUI", canvas).AddComponent<ChatManager>();
            var scroll = UI.Node("Chat", chat.transform).AddComponent<UnityEngine.UI.ScrollRect>();
            var content = UI.Node("ChatContent", scroll.transform);
            // ScrollRect needs a RectTransform for its content; this cast throws
            // InvalidCastException if the node was given a plain Transform.
            scroll.content = (RectTransform)content.transform;
            Set(chat, "chatScrollRect", scroll);
            Set(chat, "chatContent", content.transform);
            Set(chat, "chatInputText", UI.Input("ChatInput", chat.transform));
            Set(chat, "chatEntryPrefab", ChatRow());
            var ping = UI.Node("PingUI", canvas).AddComponent<PingUIManager>();
            Set(ping, "pingText", UI.Text("Ping", ping.transform));
            PlayerPrefabs.InGameUI(canvas);
            // The pause menu gets its own newly created Scene_Manager object.
            OfflineScenes.PauseMenu(canvas, new GameObject("Scene_Manager").AddComponent<Scene_Manager>());
        }

        /// <summary>
        /// Child names come from the popup name: "ErrorPopup" yields "ErrorPopupTitle" and
        /// "ErrorPopupMessage", so the two popups never share child names.
        /// </summary>
        static PopupUIManager Popup(string name, Transform parent)
        {
            var popup = UI.Node(name, parent).AddComponent<PopupUIManager>();
            Set(popup, "title", UI.Text(name + "Title", popup.transform));
            Set(popup, "message", UI.Text(name + "Message", popup.transform));
            return popup;
        }

        /// <summary>
        /// Row template for the lobby list; each row's name text, player text and Join button are
        /// handed to its LobbyListEntry.
        /// </summary>
        static GameObject LobbyRow()
        {
            var row = GameObject.CreateAsset("LobbyRow");
            // The RectTransform is added before any children are attached, so the row is a UI
            // object when its texts and button are parented to it.
            row.AddComponent<RectTransform>();
            var entry = row.AddComponent<LobbyListEntry>();
            Set(entry, "lobbyName", UI.Text("RowLobbyName", row.transform));
            Set(entry, "lobbyPlayers", UI.Text("RowLobbyPlayers", row.transform));
            Set(entry, "joinButton", UI.Button("Join", row.transform));
            return row;
        }

        static GameObject PlayerRow()
        {
            var row = GameObject.CreateAsset("PlayerRow");
            row.AddComponent<RectTransform>();
            var entry = row.AddComponent<PlayerListEntry>();
            Set(entry, "playerNameText", UI.Text("RowPlayerName", row.transform));
            // Fixed colours go into the entry's playerColour (green) and otherColour (white)
            // fields.
            Set(entry, "playerColour", Color.green);
            Set(entry, "otherColour", Color.white);
            Set(entry, "captainMarkerLogo", UI.Image("CaptainMarker", row.transform));
            // Promote and Kick buttons are on every row; the entry receives them and no click
            // handlers are set here.
            Set(entry, "makeCaptainButton", UI.Button("Promote", row.transform));
            Set(entry, "kickPlayerButton", UI.Button("Kick", row.transform));
            return row;
        }

        static GameObject ChatRow()
        {
            var row = GameObject.CreateAsset("ChatRow");
            row.AddComponent<RectTransform>();
            var entry = row.AddComponent<ChatEntry>();
            Set(entry, "playerNameText", UI.Text("ChatName", row.transform));
            Set(entry, "messageText", UI.Text("ChatMessage", row.transform));
            Set(entry, "playerColour", Color.green);
            Set(entry, "otherColour", Color.white);
            // Chat rows carry a third colour beyond the player-row pair, yellow, in serverColour.
            Set(entry, "serverColour", Color.yellow);
            return row;
        }

        /// <summary>The colour picker: one child with an Image and a Button per server colour (twelve).</summary>
        static Color_Selector ColourSelector(Transform parent)
        {
            var selector = UI.Node("ColourSelector", parent).AddComponent<Color_Selector>();
            var pickers = UI.Node("ColourPickers", selector.transform);
            // The loop runs i from 0 to 11, giving Picker0 to Picker11; these buttons get no
            // handlers and are found by the selector as children of the parent it is given.
            for (int i = 0; i < 12; i++) UI.Button("Picker" + i, pickers.transform);
            // The picker group starts hidden.
            pickers.SetActive(false);
            Set(selector, "colorSelectionParent", pickers.transform);
            // The selector is given the Image component of the CurrentColour button, not the
            // button.
            Set(selector, "currentColorImage", UI.Button("CurrentColour", selector.transform).GetComponent<UnityEngine.UI.Image>());
            Set(selector, "rendererPlayer", UI.Mesh("PlayerMesh1", selector.transform));
            Set(selector, "rendererPlayer2", UI.Mesh("PlayerMesh2", selector.transform));
            return selector;
        }
    }
}
