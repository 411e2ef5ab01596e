/*
 * A serialized value keyed by rarity and item type, kept in a drop table's multiplier list.
 */
using System;
using Loot;

[Serializable]
public class LootWeight
{
    public ItemRarity rarity;
    public ItemType type;
    public float value;
}
