/*
 * Keeps one scene-wide manager that queues decal objects in spawn order and caps them at
 * maxDecals. When a registration goes over the cap, the oldest is destroyed and the rest get
 * priorities renumbered from oldest to newest.
 */
using UnityEngine;
using System.Collections.Generic;

public class DecalManager : MonoBehaviour
{
    public static int DecalSpawnCounter = 0;

    public static DecalManager Instance { get; private set; }

    [SerializeField] private int maxDecals = 100;

    private Queue<GameObject> _decalQueue = new Queue<GameObject>();

    private void Awake()
    {
        // A second manager destroys its own object, leaving the first as Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }
    
    public void RegisterDecal(GameObject decalObject)
    {
        _decalQueue.Enqueue(decalObject);

        // Example: with maxDecals 100, the 101st decal removes the oldest, leaving priorities 0 to
        // 99 and the counter at 100.
        if (_decalQueue.Count > maxDecals)
        {
            GameObject old = _decalQueue.Dequeue();
            if (old != null)
                Destroy(old);

            DecalSpawnCounter = 0;
            RefreshAllPriorities();
        }
    }

    private void RefreshAllPriorities()
    {
        int priority = 0;
        foreach (GameObject go in _decalQueue)
        {
            // Destroyed decals are skipped without taking a number, so priorities stay contiguous.
            if (go == null) continue;
            var dp = go.GetComponent<UnityEngine.Rendering.Universal.DecalProjector>();
            if (dp != null && dp.material != null)
                dp.material.SetFloat("Priority", priority);
            priority++;
        }
        DecalSpawnCounter = priority;
    }
}
