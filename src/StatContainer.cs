/*
 * Scene singleton that mirrors the player's stats for the UI, keeping its own StatType-to-Stat
 * dictionary and raising OnStatUpdated for each stat written. Awake registers the instance, has
 * PlayerStats load its stats, copies them in and subscribes to PlayerStats.onStatUpdated, so later
 * modifier changes pass through SetStat. OnDestroy undoes the subscription and the registration.
 * It also maps item rarities to colours.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatContainer : MonoBehaviour
{
    public Dictionary<StatType, Stat> stats = new Dictionary<StatType, Stat>();
    public List<ItemRarityColor> itemRaritiesColors = new List<ItemRarityColor>();

    [Header("Components")]
    [SerializeField] private PlayerStats playerStats;

    private StatClass_SO statClass;

    public static StatContainer Instance { get; private set; }
    public event Action<StatType, Stat, Dictionary<StatType, Stat>> OnStatUpdated;

    private void Awake()
    {
        // A second copy destroys its own GameObject before subscribing to anything.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        // sync UI stats
        if (playerStats)
        {
            // LoadStats returns early once stats exist, so later calls keep the same Stat objects.
            playerStats.LoadStats();
            SetStat(playerStats.stats);
            statClass = playerStats.statClass;

            playerStats.onStatUpdated += SetStat;
        }
    }

    private void Update()
    {

    }

    private void OnDestroy()
    {
        if (playerStats)
            playerStats.onStatUpdated -= SetStat;

        if (Instance == this)
            Instance = null;
    }

    // set new value to player stat (when more modifier are added)
    public void SetStat(Dictionary<StatType, Stat> _newStats)
    {
        foreach (var _stat in _newStats)
        {
            SetStat(_stat.Key, _stat.Value);
        }
    }
    public void SetStat(StatType _type, Stat _stat)
    {
        if (stats.ContainsKey(_type))
        {
            // Stores the same Stat instance PlayerStats holds, so the two dictionaries share
            // objects rather than copies.
            stats[_type] = _stat;
        }
        else
        {
            stats.Add(_type, _stat);
        }

        // The third argument is always null here.
        OnStatUpdated?.Invoke(_type, _stat, null);
    }

    public Color GetRarityColor(ItemRarity _rarity)
    {
        return itemRaritiesColors.Find(go => go.rarity == _rarity).color;
    }
}
