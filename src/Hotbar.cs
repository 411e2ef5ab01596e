/*
 * An inventory with a selected slot. A pickup fills the first free accepting slot; failing that,
 * it swaps out the selected slot's item, and failing that, the item of the first slot that accepts
 * it. The selection can also step to the next occupied slot. Unlike the base class, it fires
 * OnChanged on every successful pickup.
 */
using Loot;
using System;
using UnityEngine;

[Serializable]
public class Hotbar : Inventory
{
    private int selectedSlot;

    public Hotbar(InventoryData _data) : base(_data) { }

    public override bool PickupOrSwap(Item _item, out int slotOutID, out Item _itemToSwap)
    {
        _itemToSwap = null;
        slotOutID = IReference.DefaultID;
        if (TryAddItem(_item, out slotOutID))
        {
            OnChanged?.Invoke();
            return true;
        }
        //  There's a slot selected
        if (selectedSlot != IReference.DefaultID)
        {
            // The displaced item comes back through _itemToSwap for the caller to place in the
            // world.
            if (TestSlotAndDrop(_item, selectedSlot, out slotOutID, out _itemToSwap))
            {
                OnChanged?.Invoke();
                return true;
            }
        }
        //  we attempt to swap
        for (int i = 0; i < Size; i++)
        {
            if(TestSlotAndDrop(_item, i, out slotOutID, out _itemToSwap))
            {
                OnChanged?.Invoke();
                return true;
            }
        }
        return false;
    }

    public bool SetSelectedSlot(int _slotID)
    {
        if (IsSlotValid(_slotID))
        {
            selectedSlot = _slotID;
            return true;
        }
        // An invalid index clears the selection instead of keeping the old one.
        selectedSlot = IReference.DefaultID;
        return false;
    }

    public Slot GetSelectedSlot()
    {
        if (selectedSlot != IReference.DefaultID)
            return GetSlot(selectedSlot);
        return null;
    }
    public Item GetSelectedItem()
    {
        return GetSlot(selectedSlot).Item;
    }

    public bool IncrementSelectedSlot(int _val = 1, bool _wrap = true)
    {
        if (_val == 0)
            return false;

        int newSlot;
        int tempVal = _val;
        // Tries the offset _val, then one further in the same direction on each pass, up to Size
        // tries, and selects the first occupied slot other than the current one; with 4 slots,
        // slot 1 selected, _val 1 and slot 2 empty, slot 3 is chosen.
        for (int i = 0; i < Size; ++i)
        {
            if (tempVal == 0)
                break;
            if (_wrap)
            {
                newSlot = GetWrapSlotIndex(selectedSlot + tempVal);
            }
            else
            {
                // Without wrapping, indices past either end clamp to the first or last slot.
                newSlot = GetValidSlotIndex(selectedSlot + tempVal);
            }

            if (_val < 0)
                tempVal--;
            else
                tempVal++;

            if (IsSlotEmpty(newSlot) == false)
            {
                // Found new valid slot
                if (newSlot != selectedSlot)
                {
                    selectedSlot = newSlot;
                    return true;
                }
            }
        }


        return false;
    }
    public int GetSelectedSlotIndex() { return selectedSlot; } 
    private bool SetSelectedValue(int _value, bool _wrap = false)
    {
        return false;
    }
}
