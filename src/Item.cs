/*
 * A runtime item wrapping its ItemData; HasType compares that data's type with the one given.
 */
using Loot;
using UnityEngine;

public class Item
{
    public ItemData Data { get; private set; }

    public Item(ItemData _data)
    {
        Data = _data;
    }

    public bool HasType(ItemType _type)
    {
        return (Data.Type == _type);
    }
}
