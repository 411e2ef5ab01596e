/*
 * Runs a lootable chest. Interacting with it reports the chest to the loot manager, and the chest
 * opens when TriggerOpening runs: it plays sound and animation wherever OpenChest runs, but spawns
 * items only where LootManager.IsServer holds. Items come out one at a time from a coroutine. Each
 * is drawn from the assigned drop table and spread sideways across the spawn point. The
 * hasBeenOpen flag, set only by TriggerOpening, gates both opening and the hover prompt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Loot;
using static Loot.LootManager;

public class ChestEntity : LootObjectMono, IInteractable
{
    [SerializeField] private GameObject canvas;

    [SerializeField] private float itemDelay = 0.3f;
    [SerializeField] private Transform m_itemSpawnPoint;
    [SerializeField] private float throwPower = 10f;
    [SerializeField]
    private byte itemToDrop = 4;

    [SerializeField]
    private string m_animationTrigger;
    [SerializeField] private Animator m_animator;

    [SerializeField]
    private DropTable dropTable;

    private bool hasBeenOpen = false;

    public void Interact(IInteractor _interactor)
    {
        ChestCheck();
    }

    public void SetDropTable(DropTable _dropTable) { dropTable = _dropTable; }

    public void TriggerOpening() 
    { 
        if (!hasBeenOpen)
        {
            hasBeenOpen = true;
            OpenChest();
        }
    }

    [ContextMenu("OpenChest")]
    private void ChestCheck()
    {
        // This is only a request: the flag is not set here, so until TriggerOpening runs, each
        // interaction sends another request and another performance update.
        if (!hasBeenOpen)
        {
            Player_Perf_Tracker.UpdatePerf(0, Player_Perf_Tracker.Perf.CHEST);
            LootManager.Instance.TriggerChestOpening(AssignedLobby, ID);
        }
    }

    [ContextMenu("ForceOpenChest")]
    private void OpenChest()
    {
        if (AudioManager.instance != null)
        {
            AudioManager.instance.PlaySound("Chest", gameObject, true);
        }
        OnHoveredFalse();
        StartAnimation();
        // Only the server spawns items; other instances get just the sound, the hidden prompt and
        // the animation.
        if (LootManager.IsServer)
            StartCoroutine(ItemsDrop(itemToDrop));
    }

    private void StartAnimation()
    {
        if (m_animator != null) m_animator.SetTrigger(m_animationTrigger);
    }

    private float Map(float s, float a1, float a2, float b1, float b2)
    {
        // Linear remap of s from a1..a2 onto b1..b2; for example, s = 1 in 0..4 mapped onto -2..2
        // gives -1.
        return b1 + (s - a1) * (b2 - b1) / (a2 - a1);
    }

    private void RequestDropItem(int i, int _amount)
    {
        float multiplier = Mathf.Cos(3.14f / _amount); // entre -1 et 1
        // The multiplier appears on both sides and cancels whenever it is non-zero, so xVal = -2 +
        // 4 * i / _amount; with 4 items the sideways offsets are -2, -1, 0 and 1.
        float xVal = Map(multiplier * i, 0, multiplier * _amount, -2, 2);

        Vector3 vel = new(xVal, throwPower, throwPower);

        if (dropTable != null)
        {
            LootManager.Log($"Chest ({ID}): Requesting item drop...", false, LootDebugType.EntityEvent);
            Quaternion rot = Quaternion.Euler(0, m_itemSpawnPoint.localEulerAngles.y, 0) * m_itemSpawnPoint.rotation;
            LootManager.Instance.SpawnRandomItemFromLootTable(AssignedLobby, dropTable, m_itemSpawnPoint.position, rot, vel);
        }
        else
        {
            LootManager.LogError($"Chest ({ID}): Cannot generate drops, loot table is null");
        }
    }

    private IEnumerator ItemsDrop(int _amount)
    {
        LootManager.Log($"Chest ({ID}): Starting Coroutine for {_amount} items (delay: {itemDelay}s)", false, LootDebugType.EntityEvent);

        for (int i = 0; i < _amount; i++)
        {
            RequestDropItem(i, _amount);
            // The wait also follows the last item, so 4 items at 0.3 s take about 1.2 s before the
            // end log.
            yield return new WaitForSeconds(itemDelay);
        }

        LootManager.Log($"Chest ({ID}): Ended Coroutine", false, LootDebugType.EntityEvent);

        yield return null;
    }

    public void OnHoveredTrue()
    {
        if (canvas != null && !hasBeenOpen)
        {
            canvas.SetActive(true);
        }
    }

    public void OnHoveredFalse()
    {
        if (canvas != null)
        {
            canvas.SetActive(false);
        }
    }

    private void Start()
    {
        // Only a chest without an ID registers itself; one that already carries an ID skips this.
        if (ID == IReference.DefaultID)
        {
            LootManager.Log("Chest: Trying to register self", false, LootDebugType.EntityEvent);
            LootManager.Instance.RegisterNewLootObject(AssignedLobby, this);
        }
        AudioManager.instance?.PlaySound("ChestHalo", gameObject);
        OnHoveredFalse();
    }
}
