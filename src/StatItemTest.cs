/*
 * Any trigger contact appends the item straight to statInventory.statItems, bypassing AddStatItem,
 * so no modifiers or UI entry follow.
 */
using UnityEngine;

public class StatItemTest : MonoBehaviour
{
    [SerializeField] private StatItem_SO statItem;
    [SerializeField] private StatInventory statInventory;
    private void OnTriggerEnter(Collider other)
    {
        statInventory.statItems.Add(statItem);
    }
}
