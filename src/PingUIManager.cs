/*
 * Shows the client's ping as text, e.g. 42 becomes "42ms", subscribing in Start and unsubscribing
 * on destroy; with no client nothing updates.
 */
using TMPro;
using UnityEngine;
using Online.Client;

public class PingUIManager : MonoBehaviour
{
    NetworkClient net;
    [SerializeField]
    private TextMeshProUGUI pingText;   


    void Start()
    {
        net = NetworkClient.GetInstance();
        if (net != null)
        {
            net.onPingUpdate += UpdatePing;
        }
    }

    void OnDestroy()
    {
        if (net != null)
        {
            net.onPingUpdate -= UpdatePing;
        }
    }

    private void UpdatePing(int _ping)
    {
        pingText.text = string.Format("{0}ms", _ping);
    }
}
