/*
 * Switches the listed GameObjects and Behaviours on network state changes: in a game they take
 * stateOnStart, in any other listed state the opposite.
 */
using UnityEngine;
using Online.Client;

public class UpdateOnGameStart : MonoBehaviour
{
    NetworkClient net;

    /// <summary>
    /// Example: true enables them only in a game; false hides them during a game and shows them
    /// otherwise. Nothing changes before the first state event, or at all without a client.
    /// </summary>
    [SerializeField] bool stateOnStart;
    [Space]
    [SerializeField] Behaviour[] components;
    [SerializeField] GameObject[] objects;

    void Start() {
        net = NetworkClient.GetInstance();
        if (net) {
            net.onStateChange += OnStateChange;
        }
    }

    void OnDestroy() {
        if (net) {
            net.onStateChange -= OnStateChange;
        }
    }

    void OnStateChange(NetworkClient.ClientState _state) {
        switch(_state) {
            case NetworkClient.ClientState.DISCONNECTED:
            case NetworkClient.ClientState.TRYING:
            case NetworkClient.ClientState.CONNECTED:
            case NetworkClient.ClientState.IN_LOBBY:
                SetComponentsActive(!stateOnStart);
            break;

            case NetworkClient.ClientState.IN_GAME:
                SetComponentsActive(stateOnStart);
            break;
        }
    }

    private void SetComponentsActive(bool _active) {
         foreach (GameObject _obj in objects) {
            _obj.SetActive(_active);
        }

        foreach (Behaviour _comp in components) {
            _comp.enabled = _active;
        }       
    }
}
