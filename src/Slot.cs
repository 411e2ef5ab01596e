/*
 * One inventory cell: a serialized SlotData sets which item type it accepts, while the held Item
 * is a private unserialized field, so Unity does not save it.
 */
using Loot;
using System;
using UnityEngine;

[Serializable]
public class Slot
{
    [SerializeField]
    private SlotData m_data;

    private Item m_item;

    public bool IsEmpty => m_item == null;
    public Item Item => m_item;
    // ancienne méthode, garder pour le moment pour compatibilité parfaite avec le code déjà utilisé dans le projet
    [Obsolete]
    public bool Empty => IsEmpty;

    public SlotData Data => m_data;
    
    public Slot(SlotData _data)
    {
        m_data = _data;
    }

    public bool TryAddItem(Item _item)
    {
        if (IsItemValid(_item) == false)
            return false;

        // A valid item is still refused when the slot is occupied.
        if (IsEmpty)
        {
            m_item = _item;
            return true;
        }

        return false;
    }

    public void ClearItem()
    {
        m_item = null;
    }

    public bool IsItemValid(Item _item)
    {
        if (_item == null)
            return false;

        if (m_data == null)
            return false;
    
        // ItemType.Any accepts any type.
        if (m_data.Type != ItemType.Any)
            if (_item.Data.Type != m_data.Type)
                return false;

        return true;
    }

    public void AddItem(Item item, bool force=false)
    {
        // Neither path checks the type; forcing replaces a held item, and otherwise an occupied
        // slot is left unchanged without notice.
        if (force)
        {
            m_item = item;
            return;
        }
        if (m_item == null)
        {
            m_item = item;
            return;
        }
    }
}
