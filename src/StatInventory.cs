using System.Collections.Generic;
using UnityEngine;

public class StatInventory : MonoBehaviour
{
    [SerializeField] private PlayerStats playerStats;

    [SerializeField] private GameObject statInventoryUI;
    [SerializeField] private GameObject statItemTemplate;

    public List<StatItem_SO> statItems = new List<StatItem_SO>();
    public List<GameObject> statItemsList = new List<GameObject>();
    public List<RarityFactorStatItem> raritiesFactors = new List<RarityFactorStatItem>();
    // The scaled copies given to playerStats, by entry (id plus rarity), so that a removal takes
    // back those of every pickup.
    private Dictionary<string, List<StatModifier>> appliedModifiers = new Dictionary<string, List<StatModifier>>();


    /// <summary>
    /// Entries are grouped by id plus rarity. The first copy creates the UI entry, and later copies
    /// only raise the amount. Modifiers are applied on every pickup.
    /// </summary>
    public void AddStatItem(StatItem_SO _statItem)
    {
        // verify item GO exist in inventory
        GameObject _itemGO = GetStatItemGO(_statItem);

        if (_itemGO == null)
        {
            // item GO doesn't exist
            statItems.Add(_statItem);
            ApplyItemModifier(_statItem);

            // item GO creation in UI
            GameObject statItem = Instantiate(statItemTemplate, statInventoryUI.transform);
            // The name is the key GetStatItemGO searches for, so the two must match.
            statItem.name = _statItem.id + _statItem.rarity.ToString();
            statItem.GetComponent<StatItemUI>().Setup(_statItem, GetRarityFactor(_statItem.rarity));
            statItemsList.Add(statItem);
        }
        else
        {
            // item GO already exist
            ApplyItemModifier(_statItem);

            // add amount
            var _itemGOAmount = _itemGO.GetComponent<StatItemUI>();
            _itemGOAmount.itemAmount = _itemGOAmount.itemAmount + 1;
            _itemGOAmount.itemAmountText.text = "x" + _itemGOAmount.itemAmount;

        }
    }

    /// <summary>
    /// Removes one list entry, but destroys the whole UI entry and takes back the modifiers of
    /// every pickup, whatever its amount.
    /// </summary>
    public void RemoveStatItem(StatItem_SO _statItem)
    {
        if (statItems.Contains(_statItem))
        {
            statItems.Remove(_statItem);
            var _itemGO = GetStatItemGO(_statItem);

            if (_itemGO != null)
            {
                Destroy(_itemGO);
                statItemsList.Remove(_itemGO);
            }

            // remove modifier
            if (appliedModifiers.TryGetValue(_statItem.id + _statItem.rarity.ToString(), out List<StatModifier> _applied))
            {
                foreach (var _modifier in _applied)
                {
                    // Stat removes by reference, so only instances that were actually added are
                    // matched.
                    playerStats.RemoveModifier(_modifier);
                }
                appliedModifiers.Remove(_statItem.id + _statItem.rarity.ToString());
            }
        }
    }

    private void ApplyItemModifier(StatItem_SO _statItem)
    {
        string _key = _statItem.id + _statItem.rarity.ToString();
        if (!appliedModifiers.ContainsKey(_key)) appliedModifiers[_key] = new List<StatModifier>();
        // add modifier
        foreach (var _modifier in _statItem.modifiers)
        {
            StatModifier clonedMod = new StatModifier(_modifier);
            clonedMod.value = clonedMod.value * GetRarityFactor(_statItem.rarity);
            playerStats.AddModifier(clonedMod);
            appliedModifiers[_key].Add(clonedMod);
        }
    }

    /// <summary>
    /// Linear search by GameObject name.
    /// </summary>
    private GameObject GetStatItemGO(StatItem_SO _statItem)
    {
        foreach (var _itemGO in statItemsList)
        {
            if (_itemGO.name == _statItem.id + _statItem.rarity.ToString())
            {
                return _itemGO;
            }
        }
        return null;
    }

    public float GetRarityFactor(ItemRarity _rarity)
    {
        return raritiesFactors.Find(go => go.rarity == _rarity).factor;
    }
    private void Update()
    {

    }
}
