/*
 * One drop pool entry: an item and its weights. DropTable sums finalWeight, which is hidden in the
 * inspector.
 */
using System;
using Loot;

[Serializable]
public class ItemWeight
{
    public ItemData item;
    public float baseWeight;
    [UnityEngine.HideInInspector]
    public float multiplier;
    [UnityEngine.HideInInspector]
    public float finalWeight;
}
