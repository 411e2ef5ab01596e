/*
 * A stat value built from a base plus a list of modifiers, with the result cached. Flat modifiers
 * are summed onto the base, and the total is then scaled by the sum of all percent modifiers.
 * AddModifier and RemoveModifier mark the cache dirty, and GetValue recomputes only then.
 */
using System;
using System.Collections.Generic;
using Unity.VisualScripting;

// stats
public class Stat
{
    public float baseValue;
    public List<StatModifier> modifiers;

    private float lastValue;
    /// <summary>
    /// Starts dirty so the first GetValue computes. Direct writes to baseValue or modifiers do not
    /// set it.
    /// </summary>
    private bool isDirty = true;

    public Stat(float _baseValue)
    {
        this.baseValue = _baseValue;
        modifiers = new List<StatModifier>();

    }

    public void AddModifier(StatModifier _modifier)
    {
        modifiers.Add(_modifier);
        isDirty = true;
    }

    public void RemoveModifier(StatModifier _modifier)
    {
        // Contains and Remove compare StatModifier references, so only the very instance that was
        // added is removed.
        if (modifiers.Contains(_modifier))
        {
            modifiers.Remove(_modifier);
            isDirty = true;
        }
    }

    public float GetValue()
    {
        if (!isDirty) { return lastValue; }

        float flatBonus = baseValue;
        float percentBonus = 0;
        foreach (var modifier in modifiers)
        {
            switch (modifier.type)
            {
                case ModifierType.FLAT:
                    flatBonus += modifier.value;
                    break;
                case ModifierType.PERCENT:
                    percentBonus += modifier.value / 100;
                    break;
            }
        }

        // Percents add, not compound. Base 100 with +10 flat, 20% and 30% gives 110 × 1.5 = 165.
        flatBonus *= (1 + percentBonus);

        lastValue = flatBonus;
        isDirty = false;
        return lastValue;
    }

    public string ToString(StatType _type)
    {
        // MOVE_SPEED becomes "move_speed", then "Move_speed", then "Move speed".
        return _type.ToString().ToLower().FirstCharacterToUpper().Replace("_", " ");
    }


}
