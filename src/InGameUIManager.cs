/*
 * Runs the in-game overlay: at start it builds one coloured icon per lobby player, shows the
 * player count and subscribes to alerts and kill events. Each kill of a known player grays out the
 * icon, lowers the count and, when the local player was the killer, flashes the victim's name;
 * "KILL" alerts show a titled panel. Both banners are coroutines that a newer call restarts, and
 * OnDestroy removes the handlers again.
 */
using System.Collections;
using System.Collections.Generic;
using Online.Client;
using Online.Shared.Game;
using UnityEngine;
using TMPro;

public class InGameUIManager : MonoBehaviour {

    [Header("Players Alive")]
    [SerializeField] private GameObject aliveBarPanel;
    [SerializeField] private RectTransform aliveBarContent;
    [SerializeField] private GameObject playerIconEntryPrefab;
    [Space]
    [SerializeField] private GameObject aliveCountPanel;
    [SerializeField] private TextMeshProUGUI playerCountText;

    [Header("Kill")]
    [SerializeField] private GameObject killPanel;
    [SerializeField] private TextMeshProUGUI playerKilledText;

    [Space]
    [SerializeField] private GameObject alertPanel;
    [SerializeField] private TextMeshProUGUI alertText;

    private NetworkClient net;

    /// <summary>
    /// Player ID to icon for players still alive; an entry leaves on death, so a second kill report
    /// for the same ID changes nothing.
    /// </summary>
    private Dictionary<int, PlayerIconEntry> players;
    private Coroutine ongoingKillCoroutine;
    private Coroutine ongoingAlertCoroutine;

    void Start() {
        net = NetworkClient.GetInstance();

        // Must exist before SetupOnGameStart fills it.
        players = new Dictionary<int, PlayerIconEntry>();
        SetupOnGameStart();

        killPanel.gameObject.SetActive(false);
        alertPanel.gameObject.SetActive(false);
    }

    private void OnPlayerKilled( int _victimID, int _victimDamageableid, int _attackerDamageableID) {
        if (players.Remove(_victimID, out PlayerIconEntry _icon)) {
            _icon.GrayOut();
            // Relies on the count text holding an integer, set in SetupOnGameStart; each known
            // victim lowers it by one, once.
            playerCountText.text = (int.Parse(playerCountText.text) - 1).ToString();
            // The kill banner is for the killer: the attacker is an entity ID, so it is compared
            // with the local player's object. Without a lobby nothing is shown.
            if (net.GetLobby().TryGet(out LobbyObject _lobby) &&
                _lobby.GetEntities().TryGetValue(_attackerDamageableID, out var _attacker) && _attacker.Item1 == _lobby.GetClientObject()) {
                DisplayKill(_lobby.GetData().GetPlayer(_victimID).GetNickname());
            }
        }
    }

    private void OnAlertReceive(string _type, string _title) {
        // Only the "KILL" type shows anything; other types are ignored.
        switch (_type) {
            case "KILL":
                DisplayAlert(_title);
            break;
        }
    }

    private void SetupOnGameStart() {
        // Without a lobby no icons are built, the count text keeps its prior value and no handler
        // is subscribed, so kills and alerts never reach this object.
        if (net.GetLobby().TryGet(out LobbyObject _lobby)) {
            Lobby _lobbyData = _lobby.GetData();

            foreach (Player _player in _lobbyData.GetPlayers().Values) {
                PlayerIconEntry _entry = Instantiate(playerIconEntryPrefab, aliveBarContent).GetComponent<PlayerIconEntry>();
                _entry.Setup(_player.GetID(), _player.GetColour()); 
                // Dictionary.Add throws if two players share an ID.
                players.Add(_player.GetID(), _entry);
            }

            playerCountText.text = _lobbyData.GetPlayersCount().ToString();

            net.onAlertReception += OnAlertReceive;
            _lobbyData.onPlayerKilled += OnPlayerKilled;
        }
    }

    private void DisplayKill(string _victimName) {
        Debug.Log("Killed " + _victimName);
        // Stopping the running banner first keeps the old coroutine from hiding the new name when
        // its timer ends.
        if (ongoingKillCoroutine != null)
            StopCoroutine(ongoingKillCoroutine);
        
        ongoingKillCoroutine = StartCoroutine(KillVisual(_victimName));
    }

    IEnumerator KillVisual(string _victimName, float _visibleTime = 1.0f) {
        playerKilledText.text = _victimName;
        killPanel.gameObject.SetActive(true);
        yield return new WaitForSeconds(_visibleTime);
        killPanel.gameObject.SetActive(false);
        ongoingKillCoroutine = null;
        yield return null;
    }

    private void DisplayAlert(string _title) {
        if (ongoingAlertCoroutine != null)
            StopCoroutine(ongoingAlertCoroutine);
        
        // Passes 5 seconds, so the 3-second default of AlertVisual is not used here.
        ongoingAlertCoroutine = StartCoroutine(AlertVisual(_title, 5.0f));
    }

    IEnumerator AlertVisual(string _title, float _visibleTime = 3.0f) {
        alertText.text = _title;
        alertPanel.gameObject.SetActive(true);
        yield return new WaitForSeconds(_visibleTime);
        alertPanel.gameObject.SetActive(false);
        ongoingAlertCoroutine = null;
        yield return null;
    }

    void OnDestroy() {
        // The assignment fetches the client again; the Unity object check skips unsubscribing when
        // it is missing or destroyed.
        if (net = NetworkClient.GetInstance()) {
            net.onAlertReception -= OnAlertReceive;
            if (net.GetLobby().TryGet(out LobbyObject _lobby)) {
                _lobby.GetData().onPlayerKilled -= OnPlayerKilled;
            }
        }
    }
}
