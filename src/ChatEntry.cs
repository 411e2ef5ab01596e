/*
 * Fills one chat line: Setup stores the sender's ID and time, then writes the nickname, picks the
 * name colour and writes the message text. The colour step reads the local client, so Setup must
 * run before anything relies on the colour.
 */
using System;
using Online.Client;
using Online.Shared.Game;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class ChatEntry : MonoBehaviour {

    [Header("Player")]
    [SerializeField] private TextMeshProUGUI playerNameText;
    [Space]
    [SerializeField] private Color playerColour;
    [SerializeField] private Color otherColour;
    [SerializeField] private Color serverColour;
    [Header("Text")]
    [SerializeField] private TextMeshProUGUI messageText;
    private int senderID;
    private DateTime sentTime;
    private NetworkClient client; 

    public void Setup(int _id, string _nickname, string _message, DateTime _sentTime) {
        senderID = _id;
        sentTime = _sentTime;
        // Fetched before SetNameColour, which compares the sender with this client's ID.
        client = NetworkClient.GetInstance();
        SetName(_nickname);

        SetNameColour();
        SetMessage(_message);
    }

    public void SetName(string _name) => playerNameText.text = _name;

    private void SetNameColour() {
        // Sender ID -67 gets the server colour; any other ID gets the player colour only when it
        // equals the local client's ID, and the other colour when it differs or no client exists.
        if (senderID == -67) {
            playerNameText.color = serverColour;
        }
        else {
            playerNameText.color = (client != null && client.GetID() == senderID) ? playerColour : otherColour ;
        }
    }

    public void SetMessage(string _msg) => messageText.text = _msg;
}
