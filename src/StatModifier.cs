/*
 * Serializable record of one change to a stat: which stat, flat or percent, and the amount. The
 * copy constructor lets StatInventory scale a copy without altering the item asset's instance.
 */
using System;
using UnityEngine;

[Serializable]
public class StatModifier
{
    public StatType statType;
    public ModifierType type;
    public float value;

    public StatModifier(StatType _statType, float _value, ModifierType _modifierType)
    {
        this.statType = _statType;
        this.value = _value;
        this.type = _modifierType;
    }

    public StatModifier(StatModifier _original)
    {
        this.statType = _original.statType;
        this.type = _original.type;
        this.value = _original.value;
    }
}
