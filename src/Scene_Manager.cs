/*
 * Handles scene changes: it loads scenes by name, returns to Main_Menu on the Escape input action
 * when goBackMenu is set, and leaves an online lobby. Leaving either sends a LeaveLobby packet to
 * the server or, with no valid lobby, loads the menu directly.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using LiteNetLib.Utils;
using Online.Client;
using Online.Shared.Utils;
using Online.Shared.Networking;

public class Scene_Manager : MonoBehaviour
{
    [SerializeField] bool goBackMenu;
    InputAction escape;
    void Start()
    {
        // Looks up the "Escape" action by name in the project-wide input actions.
        escape = InputSystem.actions.FindAction("Escape");
    }

    public void LoadScene(string _name)
    {
        SceneManager.LoadScene(_name);
    }

    public void Update()
    {
        if (goBackMenu == true)
            if (escape.WasCompletedThisFrame() == true)
                LoadScene("Main_Menu");
    }

    public void LeaveOnline()
    {
        // With a live client in a valid lobby, LeaveLobby is sent and no scene is loaded here.
        // Otherwise the menu loads directly.
        if (NetworkClient.GetInstance() && NetworkClient.GetInstance().GetLobby().IsValid())
        {
            Zone_Manager zone_man = FindAnyObjectByType<Zone_Manager>();
            if(zone_man)
            {
                zone_man.ResetZone();
            }
            // Resets the time scale to 1, so a slowed or paused game does not stay that way after
            // leaving.
            Time.timeScale = 1f;

            // The packet carries only the LeaveLobby type byte, sent reliably without ordering.
            NetDataWriter netDataWriter = new();

            netDataWriter.Put((byte)ClientPacketType.LeaveLobby);

            NetworkClient.GetInstance().SendPacketToServer(netDataWriter, LiteNetLib.DeliveryMethod.ReliableUnordered);
            Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, "CLIENT", ClientPacketType.LeaveLobby, netDataWriter);
            return;
        }

        LoadScene("Main_Menu");
    }
}
