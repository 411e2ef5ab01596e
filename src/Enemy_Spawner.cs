/*
 * Spawns batches of enemies from prefabs at its own position on a jittered timer. It runs either
 * always or only while some collider on the Player_Damageable layer within 50 units can be reached
 * over the NavMesh. Stock, batch size and enemy type can each be randomized. A finite spawner
 * counts down its stock and destroys itself after the last batch, while an infinite one keeps
 * going. Each enemy is registered with the lobby given to SetLobby and parented under it, if a
 * lobby, an entity type and an IDamageable are all present.
 */
using System;
using UnityEngine;
using Online.Shared.Game;
using Online.Shared.Utils;
using UnityEngine.AI;
using ID = Online.Shared.Utils.ID;

public class Enemy_Spawner : MonoBehaviour
{
    [Header("Data :")]
    [SerializeField] private bool isEnemyRandomised = true;

    [SerializeField] private bool isSpawnAmountRandomised = true;
    [SerializeField] private int maxSpawnAmount = 20;
    [SerializeField] private int enemyAmount = 10;
    [SerializeField] private int enemyTutoAmount = 10;

    [SerializeField] private bool isSpawnRateRandomised = true;
    [SerializeField] private int maxSpawnRate = 5;
    [SerializeField] private int spawnRate = 1;

    [Header("Timer :")]
    [SerializeField] private float spawnInterval = 5f;
    [SerializeField] private float timeBetweenPlayerDetection = 1.5f;
    /// <summary>
    /// With no valid lobby set, enemies still spawn, but registration and parenting are skipped.
    /// </summary>
    private Validator<LobbyObject> lobby = new();

    [Header("Enemy Prefabs :")]
    [SerializeField] private GameObject EnemyCacPrefab;
    [SerializeField] private GameObject EnemyDistPrefab;
    [SerializeField] private GameObject EnemyFlyPrefab;

    [Header("Data :")]
    [SerializeField] private bool isActivatedByPlayerPresence = false;
    private bool isActive = false;
    [SerializeField] private Enemy.EnemyTypes enemyType;
    [SerializeField] private bool isSpawnerInfinite = false;

    private float spawnTimer = 0f;
    private float spawnCheckTimer = 0f;

    private Collider[] collidersList;
    private LayerMask mask;

    private void Start()
    {
        // Buffer for the non-allocating overlap query. Colliders beyond its length are not seen.
        collidersList = new Collider[(int)ColliderListSize.SIZE];
        mask = LayerMask.GetMask("Player_Damageable");

        if (isActivatedByPlayerPresence == false)
        {
            isActive = true;
        }
        else {
            isActive = false;
        }

        if (isSpawnAmountRandomised)
        {
            // The int upper bound of Range is exclusive, so this yields 1 to maxSpawnAmount, which
            // is 1 to 20 by default.
            enemyAmount = UnityEngine.Random.Range(1, maxSpawnAmount + 1);
        }

        // enemyTutoAmount starts equal to the stock and drops by one for each spawned enemy, so it
        // reports how many are still to come.
        enemyTutoAmount = enemyAmount;
    }

    private void Update()
    {
        if (isActivatedByPlayerPresence)
        {
            // Detection runs every timeBetweenPlayerDetection seconds instead of every frame.
            // Because the timer starts at 0, the first check happens on the first frame.
            if (spawnCheckTimer > 0)
            {
                spawnCheckTimer -= Time.deltaTime;
            }
            else {
                TargetDetection();
                spawnCheckTimer = timeBetweenPlayerDetection;
            }
        }

        if (isActive)
        {
            if (spawnTimer > 0)
            {
                spawnTimer -= Time.deltaTime;
            }
            else {
                // The float Range is inclusive, so the default 5 s interval varies from 4.5 to 5.6
                // s. Because the timer starts at 0, the first batch appears on the first active
                // frame.
                spawnTimer = spawnInterval + UnityEngine.Random.Range(-0.5f, 0.6f);

                if (isSpawnRateRandomised)
                {
                    spawnRate = UnityEngine.Random.Range(1, maxSpawnRate + 1);
                }

                if (isSpawnerInfinite == false)
                {
                    // With a stock of 7 and a rate of 3, the spawner spawns 3 leaving 4, then 3
                    // leaving 1. Since 1 - 3 is not above 0, it then spawns the last 1 and
                    // destroys itself. A rate equal to the remaining stock also takes the final
                    // branch.
                    if (enemyAmount - spawnRate > 0)
                    {
                        SpawnEnemy(spawnRate);
                        enemyAmount -= spawnRate;
                    }
                    else {
                        SpawnEnemy(enemyAmount);
                        enemyTutoAmount = 0;
                        Destroy(gameObject);
                    }
                }
                else { 
                    // In infinite mode enemyAmount is never consumed.
                    SpawnEnemy(spawnRate);
                }
            }
        }
    }

    private void SpawnEnemy(int _rate)
    {
        for (int index = 0; index < _rate; index++)
        {
            enemyTutoAmount--;
            if (isEnemyRandomised)
            {
                // Range excludes 3, so only 0 to 2 come out. The rolled type overwrites the
                // serialized enemyType and stays there.
                switch (UnityEngine.Random.Range(0, 3))
                {
                    case 0:
                        enemyType = Enemy.EnemyTypes.CAC;
                        break;
                    case 1:
                        enemyType = Enemy.EnemyTypes.DIST;
                        break;
                    case 2:
                        enemyType = Enemy.EnemyTypes.FLY;
                        break;
                    default:
                        Debug.LogWarning("Unexpected case happened in the switch case n°1 based in the \"Enemy_Spawner.cs file\" -> (SpawnEnemy() function)");
                        break;
                }
            }

            GameObject enemyInstance = null;
            ID.EntityType entityType = ID.EntityType.None;

            switch (enemyType)
            {
                case Enemy.EnemyTypes.CAC:
                    enemyInstance = Instantiate(EnemyCacPrefab, transform.position, transform.rotation);
                    entityType = ID.EntityType.Ennemy1;
                    break;
                case Enemy.EnemyTypes.DIST:
                    enemyInstance = Instantiate(EnemyDistPrefab, transform.position, transform.rotation);
                    entityType = ID.EntityType.Ennemy2;
                    break;
                case Enemy.EnemyTypes.FLY:
                    enemyInstance = Instantiate(EnemyFlyPrefab, transform.position, transform.rotation);
                    entityType = ID.EntityType.Ennemy3;
                    break;
                default:
                    Debug.LogWarning("Unexpected case happened in the switch case n°2 based in the \"Enemy_Spawner.cs file\" -> (SpawnEnemy() function)");
                    break;
            }

            // If any of the four checks fails, the enemy still exists in the scene but is neither
            // registered nor parented to the lobby.
            if (enemyInstance != null && lobby.TryGet(out var currentLobby) && entityType != ID.EntityType.None && enemyInstance.TryGetComponent<IDamageable>(out var damageable))
            {
                currentLobby.SubscribeEntity(entityType, enemyInstance, damageable, true);
                enemyInstance.transform.SetParent(currentLobby.transform);
            }
        }    
    }

    public void TargetDetection()
    {
        int detectedColliders = Physics.OverlapSphereNonAlloc(transform.position, 50f, collidersList, mask);

        for (int index = 0; index < detectedColliders; index++)
        {
            Transform target = collidersList[index].transform;

            // The first reachable target activates spawning. If nothing is detected or reachable,
            // spawning stops until a later check finds one.
            if (IsTargetOnNavMesh(target)) {
                isActive = true;
                return;
            }
        }

        isActive = false;
    }

    private bool IsTargetOnNavMesh(Transform _transform)
    {
        if (_transform != null && HasCompletePath(_transform.position)) {
            return true;
        }  
        return false; 
    }

    private bool HasCompletePath(Vector3 _targetPos)
    {
        NavMeshPath path = new NavMeshPath();
        // Only a complete path counts, so targets reachable by just a partial path do not activate
        // the spawner.
        if (NavMesh.CalculatePath(transform.position, _targetPos, NavMesh.AllAreas, path) && path.status == NavMeshPathStatus.PathComplete) {
            return true;
        }
        return false;
    }

    public void SetLobby(LobbyObject _lobby)
    {
        if (lobby == null) {
            lobby = new Validator<LobbyObject>();
        }

        if (_lobby == null) {
            // A null lobby invalidates the stored one, so later spawns skip registration.
            lobby.Invalidate();
        }
        else {
            lobby.Set(_lobby, true);
        }
    }

    public int GetEnemyTutoAmount()
    {
        return enemyTutoAmount;
    }
}
