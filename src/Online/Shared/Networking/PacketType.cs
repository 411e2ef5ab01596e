namespace Online.Shared.Networking
{
    /// <summary>
    /// First byte of every packet a client sends. Senders and handlers name some packets
    /// differently, so those names share one value.
    /// </summary>
    public enum ClientPacketType : byte
    {
        SendSettings = 1, SendPlayerSettings = SendSettings,
        Introduce = 2,
        CreateLobby = 3, CREATE_LOBBY = CreateLobby,
        JoinLobby = 4, JOIN_LOBBY = JoinLobby,
        RequestLobbiesList = 5, AskLobbiesList = RequestLobbiesList,
        // Leaving after spectating is leaving the lobby: the server has no separate case.
        LeaveLobby = 6, LEAVE_LOBBY = LeaveLobby, LEAVE = LeaveLobby, SPECFINISH = LeaveLobby,
        PromoteCaptain = 7, SET_CAPTAIN = PromoteCaptain,
        KickPlayer = 8, KICK_PLAYER = KickPlayer,
        ChangeColour = 9, CHANGE_COLOR = ChangeColour,
        StartGame = 10, REQUEST_START = StartGame,
        SendReady = 11, SetSceneReady = SendReady,
        SendInGameInputs = 12, DummyInputs = SendInGameInputs, SEND_INPUTS = SendInGameInputs,
        SendShoot = 13, Shot = SendShoot, SEND_SHOOT = SendShoot,
        SendLoot = 14, LOOT_MANAGER = SendLoot,
        GetZoneDamages = 15, ZoneDamages = GetZoneDamages, ZONE_DAMAGE = GetZoneDamages,
        SendChat = 16,
        Ping = 17,
    }

    /// <summary>First byte of every packet the server sends.</summary>
    public enum ServerPacketType : byte
    {
        WelcomePlayer = 1, Welcome = WelcomePlayer,
        SendLobbiesList = 2, MaxLobbies = SendLobbiesList,
        PlayerJoinedLobby = 3, PLAYER_JOINED_LOBBY = PlayerJoinedLobby,
        SendLobbyData = 4, LOBBY_DATA = SendLobbyData,
        PlayerLeftLobby = 5, PLAYER_LEFT_LOBBY = PlayerLeftLobby,
        LobbyCaptainChanged = 6, LOBBY_CAPTAIN_CHANGED = LobbyCaptainChanged,
        InitiateGame = 7, START_GAME = InitiateGame,
        UpdateColourPicker = 8, COLOURS_CHANGE = UpdateColourPicker,
        SetPlayersColour = 9, PLAYERS_COLOUR = SetPlayersColour,
        SendInGameSnapshot = 10, SNAPSHOT_GAME = SendInGameSnapshot,
        SendEnemiesSnapshot = 11, ENEMIES_UPDATES = SendEnemiesSnapshot,
        BroadcastShot = 12, SEND_SERVER_CLIENT_RANGEDWEAPON_SHOT = BroadcastShot,
        BroadcastHit = 13, UPDATE_HIT = BroadcastHit,
        BroadcastKill = 14, UPDATE_DEATH = BroadcastKill,
        UpdateStat = 15, SEND_SERVER_CLIENT_UPDATE_STAT = UpdateStat,
        UpdateXP = 16, SEND_SERVER_CLIENT_UPDATE_XP = UpdateXP,
        ChatSent = 17, PLAYER_CHAT = ChatSent,
        Alert = 18, SEND_ALERT = Alert,
        Ping = 19, PING = Ping,
        Error = 20,
        Success = 21,
        PlayerLeftGame = 22,
        // LootManagerServer writes this value as a raw byte.
        BroadcastLoot = 50,
    }

    public enum PeerState { DISCONNECTED, CONNECTED, IN_LOBBY }
}
