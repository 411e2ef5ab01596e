using System;
using UnityEngine;

[Serializable]
public struct RarityFactorStatItem
{
    public ItemRarity rarity;
    public float factor;
}

public enum ItemRarity
{
    Common,
    Rare,
    Epic,
    Legendary,
    /// <summary>
    /// Any comes after Legendary, so it is value 4 and a default ItemRarity is Common.
    /// </summary>
    Any
}

/// <summary>
/// Any is 0 and MAX is 5, so a default ItemType is Any.
/// </summary>
public enum ItemType
{
    Any, 
    WeaponPrimary, 
    WeaponSecondary,
    Melee,
    Throwable,
    [InspectorName(null)]
    MAX
}

public enum ModifierType
{
    FLAT,
    PERCENT
}

public enum StatType
{ 
    HEALTH,         // Assuring less damage reception
    STAMINA,        // How much long you can sprint 
    MOVE_SPEED,
    DAMAGE,
    CRIT_CHANCE,
    SHIELD,
    NO_TYPE
}

[Serializable]
public struct StatTextIcon
{ 
    public StatType statType;
    public GameObject icon;
}

[Serializable]
public struct ItemRarityColor
{
    public ItemRarity rarity;
    public Color color;
}

[Serializable]
public struct WeaponModelAnim
{ 
    public string weaponID;
    public GameObject modelObject;
    public AnimatorOverrideController animOverride;
}

public enum WeaponType
{
    Ranged,
    Bomb,
    Melee,
    Heal
}

public enum ThrowableType
{
    Bomb,
    Mine
}
