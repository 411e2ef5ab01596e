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
            // Null entries are skipped. Items that fit no slot are silently discarded.
            if (item == null) continue;

            m_hotbar.TryAddItem(new Item(item), out _);
        }
    }

    void OnDestroy()
    {
        m_hotbar.OnSetup -= OnSetupComponent;
        m_hotbar.DestroyReferences();
    }

}
