using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The local player's stock of throwables (bombs and mines), filled by picking up Bomb weapons.
/// One type is selected at a time; the explosive HUDs show the selected type and its quantity.
/// </summary>
public class ExplosiveInventory : MonoBehaviour
{
    public static ExplosiveInventory Instance;

    /// <summary>
    /// The most of each type that can be held; bombs and mines share this one limit.
    /// </summary>
    [SerializeField] private int maxStock = 3;

    private readonly Dictionary<ThrowableType, int> stocks = new Dictionary<ThrowableType, int>();

    public ThrowableType SelectedType { get; private set; } = ThrowableType.Bomb;

    /// <summary>
    /// Raised with the type whose quantity changed and its new quantity.
    /// </summary>
    public event Action<ThrowableType, int> OnStockChanged;
    public event Action<ThrowableType> OnSelectionChanged;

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

    public int GetQuantity(ThrowableType _type)
    {
        return stocks.TryGetValue(_type, out int quantity) ? quantity : 0;
    }

    public int GetMaxStock()
    {
        return maxStock;
    }

    /// <summary>
    /// Adds _amount of the config's throwable type. Returns false, adding nothing, when that would
    /// pass maxStock. When the selected type is out of stock, the added type becomes selected, so
    /// the HUD shows what was just picked up.
    /// </summary>
    public bool Add(Weapon_Config _config, int _amount)
    {
        ThrowableType type = _config.throwableType;
        int quantity = GetQuantity(type);
        if (quantity + _amount > maxStock)
        {
            return false;
        }

        stocks[type] = quantity + _amount;
        OnStockChanged?.Invoke(type, stocks[type]);

        if (type != SelectedType && GetQuantity(SelectedType) == 0)
        {
            SelectedType = type;
            OnSelectionChanged?.Invoke(SelectedType);
        }
        return true;
    }
}
