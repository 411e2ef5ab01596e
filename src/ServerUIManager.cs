using UnityEngine;
using TMPro;
using Online.Shared.Utils;
using Online.Client;

public class ServerUIManager : MonoBehaviour
{

    [Header("Player Settings")]
    [SerializeField] GameObject nicknamePanel;
    [SerializeField] TMP_InputField nicknameInput;
    [Space]
    [SerializeField] PopupUIManager successManager;
    [SerializeField] PopupUIManager errorManager;

    Validator<NetworkClient> net;

    string savedNickname;
    bool hasConnectOnce; 

    void Start() {
        // The nickname field submits through UpdateNickname as well as the public button method.
        net = new Validator<NetworkClient>();
        if (NetworkClient.GetInstance()) {
            net.Set(NetworkClient.GetInstance(), true);
            net.Get().onStateChange += UpdateState;
        }

        nicknameInput.onSubmit.AddListener(UpdateNickname);

        // GetString returns an empty string when the key is missing, so the field is left as is.
        savedNickname = PlayerPrefs.GetString("Player_Nickname");
        if (savedNickname != string.Empty) {
            nicknameInput.text = savedNickname;
        }

        hasConnectOnce = false;
    }

    void UpdateState(NetworkClient.ClientState _state) {
        switch (_state) {
            case NetworkClient.ClientState.CONNECTED:
            case NetworkClient.ClientState.IN_LOBBY:
            case NetworkClient.ClientState.IN_GAME:
                // Reset only in Start, so the saved nickname is sent on the first connected, lobby
                // or game state only.
                if (!hasConnectOnce) {
                    hasConnectOnce = true;
                    //idk what is wrong but it looks like i cant access the actions in InputAction[] in Online.Client.ClientState.InGame the state is in respawn
                    //wich lead to a unallocated error => to avoid that i'll get back to ServerUIManager state of connected when back to lobby and when connection is created to replay the actions
                    UpdateNickname(savedNickname);
                }
            break;
        }
    }

    void UpdateNickname(string _name) {
        // Only spaces are removed, so a name of spaces alone is rejected; with no saved nickname
        // the first connection shows this error popup.
        if (!string.IsNullOrEmpty(_name.Replace(" ",""))) {
            savedNickname = _name;
            // The name is kept even without a client, so it can be sent once one connects.
            if (net.TryGet(out NetworkClient _net)) {
                _net.SetNickname(_name);
                _net.SendIntroduce();
            }
        }
        else {
            errorManager.ShowMessage("Invalid nickname", "Your nickname can't be null.");
        }
    }

    public void UpdateNickname() => UpdateNickname(nicknameInput.text);



    public void ConnectToServer() {
        if (net.TryGet(out NetworkClient _net)) {
            // Connects only from DISCONNECTED; any other state, including TRYING, is left alone.
            if (_net.GetState() == NetworkClient.ClientState.DISCONNECTED) {
                _net.Connect();
            }
        }
    }   

    public void DisconnectFromServer() {
        if (net.TryGet(out NetworkClient _net)) {
            // Disconnects from every state but DISCONNECTED, so a pending TRYING attempt is
            // dropped too.
            if (_net.GetState() != NetworkClient.ClientState.DISCONNECTED) {
                _net.Disconnect();
            }
        }
    }
}
