/*
 * Drives a colour picker whose buttons are the children of colorSelectionParent, in order. Setup
 * colours and names one child per entry and disables the ones marked as taken in a bit mask.
 * Picking a colour only sends a change request to the server, while SetTeamColour applies an
 * assigned colour locally. Reset must run before Setup is repeated, because Setup adds its
 * listeners and its count on top of any earlier ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Online.Client;
using Online.Shared.Networking;
using LiteNetLib.Utils;
using Online.Shared.Utils;

public class Color_Selector : MonoBehaviour
{
    [SerializeField] private Transform colorSelectionParent;
    [SerializeField] private Image currentColorImage;
    [SerializeField] private Renderer rendererPlayer;
    [SerializeField] private Renderer rendererPlayer2;


    private sbyte currentColorIndex = -1;

    private int nbColours = 0;

    public void Setup(Dictionary<int, Tuple<Color, string>> _colours, ushort _mask)
    {
        currentColorImage.GetComponent<Button>().onClick.AddListener(() => ShowHideColorChoice());

        // Keys of _colours are read as 0 to Count-1, and child i must exist for each key. If bit i
        // of _mask is set, colour i is disabled; for example, mask 5 (binary 101) disables colours
        // 0 and 2.
        for (int i = 0; i < _colours.Count; i++)
        {
            colorSelectionParent.GetChild(i).GetComponent<Image>().color = _colours[i].Item1;
            colorSelectionParent.GetChild(i).name = $"{_colours[i].Item2}_picker";

            // Copies the loop variable so each button's lambda keeps its own index.
            int index = i;
            Button pickerButton = colorSelectionParent.GetChild(i).GetComponent<Button>();
            pickerButton.onClick.AddListener(() => ChangeColor(index));

            pickerButton.interactable = !((_mask & (1 << i)) != 0);
            nbColours++;
        }

    }

    public void Reset()
    {
        for (int i = 0; i < nbColours; i++)
        {
            colorSelectionParent.GetChild(i).GetComponent<Button>().onClick.RemoveAllListeners();
        }

        currentColorImage.GetComponent<Button>().onClick.RemoveAllListeners();

        colorSelectionParent.gameObject.SetActive(false);

        nbColours = 0;
    }

    public void ShowHideColorChoice() => colorSelectionParent.gameObject.SetActive(!colorSelectionParent.gameObject.activeSelf);

    public void UpdateColourPicker(ushort _mask)
    {
        // While the picker is hidden the mask is ignored, and the buttons keep their previous
        // state.
        if (colorSelectionParent.gameObject.activeSelf)
        {
            for(int i = 0; i < nbColours; i++)
            {
                Button pickerButton = colorSelectionParent.GetChild(i).GetComponent<Button>();
                pickerButton.interactable = !((_mask & (1 << i)) != 0);
            }
        }
    }

    public void ChangeColor(int i)
    {
        NetDataWriter writer = new NetDataWriter();
        writer.Put((byte)ClientPacketType.ChangeColour);

        writer.Put(i);
        // Packet layout is the type byte, the requested index, then the current index widened to
        // int, which is -1 before any colour has been assigned.
        writer.Put((int)currentColorIndex);

        NetworkClient.GetInstance().SendPacketToServer(writer, LiteNetLib.DeliveryMethod.ReliableUnordered);

        Logs.WritePacketSending(Logs.IMPORTANCE_LEVEL.HIGH, "CLIENT", ClientPacketType.ChangeColour, writer);
    }
    public void SetTeamColour(Color _colour, int _index)
    {
        currentColorIndex = (sbyte)_index;
        if(_index != -1)
        {
            TeamColorManager.instance.ChangePlayerColor(_colour);
            if (currentColorImage != null) currentColorImage.color = _colour;       


            // Renderer.materials returns this renderer's own material instances, so only this
            // player's swap colour changes.
            foreach(Material m in rendererPlayer.materials)
                m.SetColor("_Swap_Color", _colour);

            foreach (Material m in rendererPlayer2.materials)
                m.SetColor("_Swap_Color", _colour);
        }
        else
        {
            if (currentColorImage != null) currentColorImage.color = Color.white;
        }
    }
}
