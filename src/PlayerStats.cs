/*
 * Holds the player's stats, one Stat per StatType built from a StatClass_SO, and applies modifiers
 * to them. LoadStats must run before other methods touch stats, because it fills the dictionary
 * and hooks level-ups from PlayerLevel. Adding or removing a modifier changes the Stat in place,
 * then raises onStatUpdated with that Stat and onStatModified with the modifier. StatContainer
 * subscribes to onStatUpdated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerStats : MonoBehaviour
{
    public StatClass_SO statClass;
    public Dictionary<StatType, Stat> stats = new Dictionary<StatType, Stat>();

    [SerializeField] private PlayerLevel playerLevel;

    public Action<StatType, Stat> onStatUpdated;
    public Action<StatType, StatModifier> onStatModified;

    /// <summary>
    /// Loads once: a later call (PlayerObject.Start after StatContainer.Awake) keeps the loaded stats.
    /// </summary>
    public void LoadStats()
    {
        if (stats.Count > 0) return;
        stats.Add(StatType.HEALTH, new Stat(statClass.health_value));
        stats.Add(StatType.MOVE_SPEED, new Stat(statClass.moveSpeed_value));
        stats.Add(StatType.DAMAGE, new Stat(statClass.damage_value));

        // This is reached only on the first call, so the level-up handler is subscribed once.
        playerLevel.OnLevelUp += AddStatLevel;
    }

    public float GetValue(StatType _type)
    {
        // A stat that was never loaded reads as 1, not 0.
        if (!stats.ContainsKey(_type)) { return 1; }
        return stats[_type].GetValue();
    }

    public void SetValue(StatType _type, float _value)
    {
        if (stats.ContainsKey(_type))
        {
            // Replaces the Stat with a fresh one, so its modifiers are dropped, and no update
            // event is raised.
            stats[_type] = new Stat(_value);
        }
    }

    public override string ToString()
    {
        foreach (KeyValuePair<StatType, Stat> stat in stats)
        {
            return stat.Key.ToString() + " : " + stat.Value.GetValue().ToString();
        }
        return "No Stat found";
    }
    #region Modifier

    public void AddModifier(ModifierClass_SO _modifier)
    {
        StatModifier mod = new StatModifier(_modifier.type, _modifier.value, _modifier.multiplication);
        AddModifier(mod);
    }
    public void AddModifier(StatModifier _modifier)
    {
        // Indexing throws KeyNotFoundException if LoadStats did not create this stat.
        stats[_modifier.statType].AddModifier(_modifier);
        onStatUpdated?.Invoke(_modifier.statType, stats[_modifier.statType]);
        onStatModified?.Invoke(_modifier.statType, _modifier);
    }

    public void RemoveModifier(StatModifier _modifier)
    {
        // Removing a modifier that was never added leaves the Stat unchanged but still raises both
        // events.
        stats[_modifier.statType].RemoveModifier(_modifier);
        onStatUpdated?.Invoke(_modifier.statType, stats[_modifier.statType]);
        onStatModified?.Invoke(_modifier.statType, _modifier);
    }


    #endregion

    #region Level
    private void AddStatLevel(int _currentLevel)
    {
        foreach (var levelStat in statClass.levelStats)
        {
            if (stats.ContainsKey(levelStat))
            {
                // _currentLevel is not used, so each level-up adds the same +5. With HEALTH and
                // DAMAGE in levelStats, three level-ups add +15 flat to each.
                AddModifier(new StatModifier(levelStat, 5, ModifierType.FLAT));
            }
        }

    }

    public PlayerLevel GetLevel() { return playerLevel; }

    #endregion
}
