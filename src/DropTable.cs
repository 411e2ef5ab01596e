/*
 * Picks an item from a serialized pool by weight: a roll between 0 and totalWeight selects the
 * first entry whose running sum of finalWeight reaches it.
 */
using Loot;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Drop Table", menuName = "Loot/Drop Table")]
public class DropTable : DatabaseObject
{
    [SerializeField]
    private float totalWeight;
    public float TotalWeight => totalWeight;
    [SerializeField]
    private List<ItemWeight> m_dropPool;
    [SerializeField]
    private List<LootWeight> m_multipliers;

    public ItemData GetRandomItem()
    {
        float current = 0;
        float random = Random.Range(0, totalWeight);

        foreach (ItemWeight item in m_dropPool)
        {
            current += item.finalWeight;
            // With weights 1 and 3 and a total of 4, a roll of 2.5 passes the first entry (sum 1)
            // and picks the second (sum 4); a roll beyond the summed weights returns null.
            if (current >= random)
            {
                return item.item;
            }
        }

        return null;
    }

    public int GetRandomItemID()
    {
        ItemData item = GetRandomItem();
        return item != null ? item.ID : IReference.DefaultID;
    }
}
