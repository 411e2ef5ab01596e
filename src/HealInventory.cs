using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The local player's stock of heals, counted by rarity and filled by picking up Heal weapons.
/// One rarity is selected at a time; HealHUD_Manager shows the selected rarity and its count.
/// </summary>
public class HealInventory : MonoBehaviour
{
    public static HealInventory Instance;

    /// <summary>
    /// The most heals of one rarity that can be held.
    /// </summary>
    [SerializeField] private int maxStock = 3;

    private readonly Dictionary<ItemRarity, int> stocks = new Dictionary<ItemRarity, int>();

    public ItemRarity SelectedRarity { get; private set; } = ItemRarity.Common;

    /// <summary>
    /// Raised with the rarity whose count changed and its new count.
    /// </summary>
    public event Action<ItemRarity, int> OnStockChanged;
    public event Action<ItemRarity> OnSelectionChanged;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public int GetStock(ItemRarity _rarity)
    {
        return stocks.TryGetValue(_rarity, out int count) ? count : 0;
    }

    /// <summary>
    /// Adds one heal of _rarity. Returns false, adding nothing, when that rarity is at maxStock.
    /// When the selected rarity is out of stock, the added rarity becomes selected, so the HUD
    /// shows what was just picked up.
    /// </summary>
    public bool Add(Weapon_Config _config, ItemRarity _rarity)
    {
        int count = GetStock(_rarity);
        if (count >= maxStock)
        {
            return false;
        }

        stocks[_rarity] = count + 1;
        OnStockChanged?.Invoke(_rarity, stocks[_rarity]);

        if (_rarity != SelectedRarity && GetStock(SelectedRarity) == 0)
        {
            SelectedRarity = _rarity;
            OnSelectionChanged?.Invoke(SelectedRarity);
        }
        return true;
    }
}
