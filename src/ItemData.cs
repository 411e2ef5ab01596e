/*
 * Asset describing an item: its name, type and rarity, whether world copies despawn, a model, a
 * prefab, and a ScriptableObject that pickup code casts to weapon, stat or modifier configs to
 * decide how the item is used.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New ItemData (Default)", menuName = "Loot/Item Data")]
public class ItemData : DatabaseObject
{
    [SerializeField] private string m_name = "default_name";
    [SerializeField] private ItemType m_type;
    [SerializeField] private ItemRarity m_rarity;
    [SerializeField] private bool m_canDespawn = true;

    [SerializeField] private GameObject m_model;
    [SerializeField] private ScriptableObject m_script;
    [SerializeField] private ItemEntity m_prefab;
    public string Name => m_name;
    public ItemType Type => m_type;
    public ItemRarity Rarity => m_rarity;

    public bool CanDespawn => m_canDespawn;

    public GameObject Model => m_model;
    public ScriptableObject Script => m_script;
    public ItemEntity Prefab => m_prefab;
}
