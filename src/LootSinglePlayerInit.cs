/*
 * Awake replaces any existing loot manager with a new one before scene objects reach Start.
 */
using UnityEngine;
using Loot;
using static Loot.LootManager;

public class LootSinglePlayerInit : MonoBehaviour
{
    private void Awake()
    {
        if (LootManager.HasBeenInitialized())
            LootManager.Instance.Destroy();
        CreateInstance(true);
    }
}
