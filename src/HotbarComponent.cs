using Loot;
using System.Collections.Generic;
using UnityEngine;

public class HotbarComponent : MonoBehaviour
{
    [SerializeField] private Hotbar m_hotbar;

    public Hotbar Get() => m_hotbar;

    [SerializeField]
    private InventoryData m_inventoryData;

    public Hotbar Hotbar => m_hotbar;

    [SerializeField]
    List<ItemData> m_startingItems;

    void Start()
    {
        // Subscribe before registering so the starting items are added even if setup fires during
        // registration.
        m_hotbar.OnSetup += OnSetupComponent;
        m_hotbar.RegisterInventory();
    }

    private void OnSetupComponent()
    {
        foreach (ItemData item in m_startingItems)
        {
            // Null entries are skipped. The loot manager adds each (online: the server adds it to its
            // copy and sends the slot back), so the server's copy and this one hold the same items.
            if (item == null) continue;

            LootManager.Instance.TryAddInventoryItem(m_hotbar, item);
        }
    }

    void OnDestroy()
    {
        m_hotbar.OnSetup -= OnSetupComponent;
        m_hotbar.DestroyReferences();
    }

}
