using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StatItem", menuName = "Stats/StatItem")]
public class StatItem_SO : ScriptableObject
{
    /// <summary>
    /// id plus rarity forms the inventory grouping key.
    /// </summary>
    public string id = "";
    public string displayName = "";
    public string description = "";
    public Sprite icon;

    public ItemRarity rarity;
    public Color rarityColor;

    /// <summary>
    /// StatInventory gives PlayerStats copies scaled by the rarity's factor, not these instances.
    /// </summary>
    public List<StatModifier> modifiers = new List<StatModifier>();
}
