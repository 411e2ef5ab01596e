/*
 * Colours one player icon in the alive bar and can gray it out when the player dies.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerIconEntry : MonoBehaviour {

    [Header("Player Icon")]
    [SerializeField] private Image icon;
    private int playerID;
    private Color playerColour;

    public void Setup(int _id, Color _colour) {
        Debug.Log("setup player " + _id + " with colour " + _colour);
        playerID = _id;
        SetIconColour(_colour);
    }

    private void SetIconColour(Color _colour) {
        playerColour = _colour;
        icon.color = playerColour;
    }

    public void GrayOut() {
        // Weighted brightness with green counting most: pure red (1,0,0) becomes gray 0.2989.
        float _value = 0.2989f * playerColour.r + 0.5870f * playerColour.g + 0.1140f * playerColour.b;
        icon.color = new Color(_value, _value, _value);
    }

    public int GetID() => playerID;
}
