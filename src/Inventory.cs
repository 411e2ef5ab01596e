/*
 * A fixed array of slots built from an InventoryData asset, one slot per entry, which the loot
 * manager registers and numbers through SetID. Items go into the first slot that accepts them, can
 * be forced into a slot, or can be dropped out of one. The swap path frees an accepting slot
 * before adding again. Slot indices arrive as IConvertible and are checked, clamped or wrapped
 * depending on the method.
 */
using System;
using System.Linq;
using UnityEngine;

using Loot;

[Serializable]
public class Inventory : IReference
{
    public delegate void InventoryEvent();
    public delegate void InventoryItemEvent(Item _i);

    public InventoryEvent OnSetup;
    public InventoryEvent OnChanged;

    public InventoryItemEvent OnItemAdded;

    [SerializeField]
    protected Slot[] m_slots;

    private int m_internalID = IReference.DefaultID;
    private int m_dataID = IReference.DefaultID;
    private int lastModifiedSlot = IReference.DefaultID;

    public Inventory(InventoryData _data)
    {
        // On null data an error is logged and no slots are created.
        if (_data == null)
        {
            LootManager.LogError("Trying to create an inventory with invalid Data");
            return;
        }
        m_dataID = _data.ID;

        m_slots = new Slot[_data.Size];
        for (int i = 0; i < _data.Size; i++)
        {
            m_slots[i] = new Slot(_data[i]);
        }
    }
    public int Size
    {
        get
        {
            return m_slots.Length;
        }
    }

    public int ID => m_internalID;
    public int DataID => m_dataID;

    /// <summary>
    /// Out-of-range indices are clamped, so this[-3] reads slot 0 and this[Size + 2] reads the last
    /// slot.
    /// </summary>
    public Slot this[int i] // making the inventory class an array of slots
    {
        get
        {
            return m_slots[GetValidSlotIndex(i)];
        }
    }

    public virtual void Setup()
    {
        OnSetup?.Invoke();
    }

    public void DestroyReferences()
    {
        LootManager.Log($"Trying to unregister an inventory", false, LootDebugType.InventoryEvent);
        LootManager.Instance.UnregisterInventory(this);
    }

    public void RegisterInventory()
    {
        LootManager.Log($"Trying to register an inventory, DataID: {m_dataID}", false, LootDebugType.InventoryEvent);
        LootManager.Instance.RegisterInventory(this);
    }

    public void SetID(int _id)
    {
        // Only the first positive ID sticks; later calls are logged and ignored, and Setup does
        // not run again.
        if (m_internalID > 0)
        {
            LootManager.Log($"Invalid ID, tried to assign ({_id}), already have id ({m_internalID})", false, LootDebugType.InventoryEvent);
            return;
        }
        LootManager.Log($"Registered inventory (id:{_id}). Slot Amount:{Size}. Data:{LootManager.Instance.GetInventoryData(DataID)?.ID.ToString() ?? "NULL"}", false, LootDebugType.InventoryEvent);
        m_internalID = _id;
        // Setup fires OnSetup, so handlers must be attached before the ID is assigned in order to
        // see it.
        Setup();
    }

    public bool TryAddItem(Item _item, out int slotID)
    {
        slotID = IReference.DefaultID;
        for (int i = 0; i < m_slots.Length; i++)
        {
            // Slots are scanned in index order, so the item lands in the lowest-numbered empty
            // slot that accepts it; OnItemAdded fires, OnChanged does not.
            if (m_slots[i].TryAddItem(_item))
            {
                slotID = i;
                lastModifiedSlot = slotID;
                OnItemAdded?.Invoke(_item);
                return true;
            }
        }

        return false;
    }

    public void ForceSetItem(Item _item, int _slot = 0)
    {
        if (_slot <= -1 || _slot >= Size)
            return;

        if (_item == null)
            return;

        // Forcing overwrites any item already in the slot, with no type check.
        m_slots[_slot].AddItem(_item, true);
        OnChanged?.Invoke();
        OnItemAdded?.Invoke(_item);
    }

    public bool IsSlotEmpty(IConvertible _slot)
    {
        ValidateSlotID(_slot, out var slot, out var isValid);
        // An invalid index counts as not empty.
        if (isValid == false)
            return false;

        return m_slots[slot].IsEmpty;
    }

    public bool Pickup(ItemEntity_Pickup _itemEntity)
    {
        return _itemEntity.TryCollect(this);
    }
    public Item DropItem(IConvertible _slot)
    {
        ValidateSlotID(_slot, out int slot, out bool isValid);

        if (!isValid)
            return null;

        // An empty slot returns null, the same as an invalid index, and no event fires.
        Item itemToDrop = m_slots[slot].Item;
        m_slots[slot].ClearItem();
        return itemToDrop;
    }

    public bool IsSlotValid(IConvertible _slotID)
    {
        ValidateSlotID(_slotID, out _, out var isValid);
        return isValid;
    }

    public int GetValidSlotIndex(IConvertible _slotID)
    {
        ValidateSlotID(_slotID, out int slot);

        if (slot < 0)
            return 0;

        if (slot >= Size)
            return Size - 1;

        return slot;
    }

    public int GetWrapSlotIndex(IConvertible _slotID)
    {
        if (Size == 0)
            return IReference.DefaultID;

        ValidateSlotID(_slotID, out int slot);

        // Adding Size until the value is positive, then taking the modulo, maps negatives into
        // range: with 5 slots, -1 gives 4, 0 gives 0 and 7 gives 2.
        while (slot <= 0)
            slot += Size;
        slot %= Size;
        return slot;
    }

    public Slot GetSlot(IConvertible _slotID)
    {
        ValidateSlotID(_slotID, out int slot, out bool isValid);

        return isValid ? m_slots[slot] : null;
    }

    public virtual bool PickupOrSwap(Item _item, out int slotOutID, out Item _itemToSwap)
    {
        _itemToSwap = null;
        slotOutID = IReference.DefaultID;

        // We attempt to pickup the item in an empty slot
        if (TryAddItem(_item, out slotOutID))
        {
            return true;
        }

        //  we attempt to swap
        for (int i = 0; i < Size; i++)
        {
            if (TestSlotAndDrop(_item, i, out slotOutID, out _itemToSwap))
                return true;
        }

        // we cannot.
        return false;
    }

    public int GetSize()
    {
        return m_slots.Count();
    }

    public void DebugPrint()
    {
        string result = "INVENTORY DEBUG :";
        for (int i = 0; i < Size; i++)
        {
            if (m_slots[i].IsEmpty)
            {
                result += "\nSlot[" + i + "] : Empty";
            }
            else
                result += "\nSlot[" + i + "] : " + m_slots[i].Item.Data.Name;
        }

        Debug.Log(result);
    }

    private void ValidateSlotID(IConvertible _slotID, out int slotID)
    {
        // The cast unboxes, so the argument must be a boxed int; a long, byte or string throws
        // InvalidCastException even though each is IConvertible.
        slotID = (int)_slotID;
    }
    private void ValidateSlotID(IConvertible _slotID, out int slotID, out bool isValid)
    {
        ValidateSlotID(_slotID, out slotID);

        if (slotID >= Size || slotID < 0)
        {
            isValid = false;
            return;
        }

        isValid = true;
    }

    protected bool TestSlotAndDrop(Item _item, int _id, out int slotOutID, out Item _itemToDrop)
    {
        slotOutID = IReference.DefaultID;
        _itemToDrop = null;
        // Both callers reach this only after TryAddItem has failed, so every accepting slot is
        // full; clearing this one leaves it as the only empty slot that accepts the item, which is
        // where TryAddItem then puts it.
        if (GetSlot(_id).IsItemValid(_item))
        {
            _itemToDrop = DropItem(_id);
            return TryAddItem(_item, out slotOutID);
        }

        return false;
    }
}
