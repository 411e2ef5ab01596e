/*
 * Points a Cinemachine camera at one lobby player at a time for spectating. Start reads the
 * lobby's player list, StartSpectate aims the camera and room streaming at the current player, and
 * SwitchSpectateTarget steps through that list, reporting each nickname through
 * updateNicknameDelegate; Leave sends the server a lobby exit.
 */
using System.Collections.Generic;

using LiteNetLib.Utils;

using Online.Client;
using Online.Shared.Game;
using Online.Shared.Networking;
using Online.Shared.Utils;

using TMPro;

using Unity.Cinemachine;

   using Unity.AI.Navigation;

using UnityEngine;

public class Player_Spectate : MonoBehaviour
{
    CinemachineCamera spectateCam;
    [SerializeField] Transform playerSpectated;

    List<PlayerObject> players = new();
    int index = 0;

    RoomStreamManager roomStreamManager;

    public delegate void UpdateNickname(string nickname);
    public UpdateNickname updateNicknameDelegate;

    void Start()
    {
        SetupSpectate();
        spectateCam = GetComponent<CinemachineCamera>();
        
    }

    void SetupSpectate()
    {
        // With no client or no valid lobby, players stays empty and playerSpectated keeps its
        // serialized value.
        Validator<LobbyObject> lobbyValidator = NetworkClient.GetInstance()?.GetLobby();
        if (lobbyValidator != null && lobbyValidator.TryGet(out LobbyObject lobby))
        {
            players = lobby.GetPlayerObjects();
            playerSpectated = players[index].transform;
        }
    }

    [ContextMenu("Spectate")]
    public void StartSpectate()
    {
        roomStreamManager = FindAnyObjectByType<RoomStreamManager>();

        // Falls back to the lobby's Map child when the scene search finds no RoomStreamManager; if
        // that also fails, ChangePlayer below is skipped.
        if (!roomStreamManager)
        {
            Validator<LobbyObject> lobbyValidator = NetworkClient.GetInstance()?.GetLobby();
            if (lobbyValidator != null && lobbyValidator.TryGet(out LobbyObject lobby))
            {
                Debug.LogWarning($"Searching room stream");
                roomStreamManager = lobby.transform.Find("Map").GetComponent<RoomStreamManager>();
            }
        }

        CameraTarget ct = new CameraTarget() { TrackingTarget = playerSpectated };
        roomStreamManager?.ChangePlayer(playerSpectated);
        spectateCam.Target = ct;
        spectateCam.Priority = 10;
        updateNicknameDelegate?.Invoke(players[index].GetData().GetNickname());
    }

    public void Leave()
    {
        Zone_Manager zoneM = (Zone_Manager)FindAnyObjectByType((typeof(Zone_Manager)));
        zoneM.ResetZone();
        // Restores normal time before leaving.
        Time.timeScale = 1;
        NetDataWriter writer = new NetDataWriter();
        // The packet holds only the LeaveLobby type byte, sent reliably without ordering.
        writer.Put((byte)ClientPacketType.LeaveLobby);
        NetworkClient.GetInstance().SendPacketToServer(writer, LiteNetLib.DeliveryMethod.ReliableUnordered);
        Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, "CLIENT", ClientPacketType.LeaveLobby, writer);
    }

    public void SwitchSpectateTarget(int i)
    {
        index+=i;

        // Wraps at both ends: with 3 players, index 2 plus 1 becomes 0 and index 0 minus 1 becomes
        // 2; a larger step past an end lands on that far end, not on a remainder.
        if(index > players.Count - 1)
        {
            index = 0;
        }
        if(index < 0)
        {
            index = players.Count - 1;
        }

        playerSpectated = players[index].transform;

        CameraTarget ct = new CameraTarget() { TrackingTarget = playerSpectated };
        spectateCam.Target = ct;
        roomStreamManager?.ChangePlayer(playerSpectated);
        updateNicknameDelegate?.Invoke(players[index].GetData().GetNickname());
    }
}
