namespace Online.Shared.Networking
{
    /// <summary>First byte of every packet a client sends.</summary>
    public enum ClientPacketType : byte
    {
        SendSettings = 1,
        Introduce = 2,
        CreateLobby = 3,
        JoinLobby = 4,
        RequestLobbiesList = 5,
        // Leaving after spectating is leaving the lobby: the server has no separate case.
        LeaveLobby = 6,
        PromoteCaptain = 7,
        KickPlayer = 8,
        ChangeColour = 9,
        StartGame = 10,
        SendReady = 11,
        SendInGameInputs = 12,
        SendShoot = 13,
        SendLoot = 14,
        GetZoneDamages = 15,
        SendChat = 16,
        Ping = 17,
    }

    /// <summary>First byte of every packet the server sends.</summary>
    public enum ServerPacketType : byte
    {
        WelcomePlayer = 1,
        SendLobbiesList = 2,
        PlayerJoinedLobby = 3,
        SendLobbyData = 4,
        PlayerLeftLobby = 5,
        LobbyCaptainChanged = 6,
        InitiateGame = 7,
        UpdateColourPicker = 8,
        SetPlayersColour = 9,
        SendInGameSnapshot = 10,
        SendEnemiesSnapshot = 11,
        BroadcastShot = 12,
        BroadcastHit = 13,
        BroadcastKill = 14,
        UpdateStat = 15,
        UpdateXP = 16,
        ChatSent = 17,
        Alert = 18,
        Ping = 19,
        Error = 20,
        Success = 21,
        PlayerLeftGame = 22,
        // LootManagerServer writes this value as a raw byte.
        BroadcastLoot = 50,
    }

    public enum PeerState { DISCONNECTED, CONNECTED, IN_LOBBY }
}
