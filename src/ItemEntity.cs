/*
 * Base class for world objects carrying one Item; subclasses set the item in Initialize, and
 * removal goes through the loot manager by lobby and ID.
 */
using UnityEngine;

public abstract class ItemEntity : Loot.LootObjectMono
{
    protected Item m_item;
    public Item Item => m_item;

    [SerializeField]
    protected Transform m_attachPoint;

    public Item GetItem() { return m_item; }

    public abstract void Initialize(Item _item);

    public void DeleteItem()
    {
        Loot.LootManager.Instance.DeleteLootEntity(AssignedLobby, ID);
    }

    public bool SetItem(Item _item, bool _forceChange=false)
    {
        // An item is set only when none is held, unless forced; each successful set instantiates a
        // new copy of the model under the attach point.
        if (m_item == null | _forceChange)
        {
            m_item = _item;
            UpdateItemModel();
            return true;
        }
        return false;
    }

    protected void UpdateItemModel()
    {
        if (m_item.Data.Model == null) return;
        Instantiate(m_item.Data.Model, m_attachPoint);
    }

}
