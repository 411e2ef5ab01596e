/*
 * Drives one NavMesh enemy through a state machine of IDLE, ROAM, CHASE, LOOK_AROUND, ATTACK and
 * DIE. Awake fixes the buff flag and finds the health bar, and Start then applies buff scaling,
 * finds the weapons and sets life, so Start depends on Awake having run first. Each frame, Update
 * runs TargetDetection on a timer to pick the closest reachable player, then switches on state and
 * calls ChangeState. ChangeState stops coroutines, resets the per-cycle attack flags, drives the
 * agent and plays an animation that DidAnimChange reports once. TakeDamage lowers life, applies
 * knockback and, at zero, enters DIE; Update then grants XP and destroys the object when the death
 * clip ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.UI;
using Online.Shared.Game;
using Online.Shared.Utils;

public class Enemy : TeamColorObserver, IEnemy_Basis, IDamageable, IAttacker
{
    // Private
    NavMeshAgent agent;
    /// <summary>
    /// Resolved by SetTargetValues from the target's parent hierarchy and passed to Attack for each
    /// melee hit.
    /// </summary>
    IDamageable targetDamageable;
    /// <summary>
    /// Closest reachable player collider from the last TargetDetection pass, or null when none was
    /// found; most states branch on it.
    /// </summary>
    Transform target;
    /// <summary>
    /// When isActive is false and this is true, TakeDamage still shows a pop-up but leaves life
    /// unchanged.
    /// </summary>
    [SerializeField] bool canStillShowDamage;
    /// <summary>
    /// Set by TargetDetection and read only to pick the gizmo colour.
    /// </summary>
    bool isTargetInViewRange;
    /// <summary>
    /// Refreshed every CHASE frame while the target is reachable, so the enemy can keep walking to
    /// it after the target stops being reachable.
    /// </summary>
    Vector3 lastKnownTargetPos;
    /// <summary>
    /// Picked at random in Start and kept for the enemy's lifetime; it decides which side
    /// LookLeftRight turns to first.
    /// </summary>
    EnemyLookingRotations startByLooking;
    /// <summary>
    /// These three rotations are recomputed in StartLookAround from whatever rotation the enemy has
    /// when LOOK_AROUND begins.
    /// </summary>
    Quaternion initialRotationAngle;
    Quaternion leftRotationAngle;
    Quaternion rightRotationAngle;
    Coroutine lookAroundCoroutine;
    /// <summary>
    /// Preallocated buffer for OverlapSphereNonAlloc; colliders beyond its length are dropped from
    /// a detection pass.
    /// </summary>
    Collider[] collidersList;
    /// <summary>
    /// Holds only the "Player_Damageable" layer, used both for the detection sphere and for the
    /// attack line-of-sight raycast.
    /// </summary>
    LayerMask mask;

    // Public
    [Header("Roam / Detection :")]
    [SerializeField] bool isActive = true;
    /// <summary>
    /// Radius of the random circle GetRandomPos samples around the current position.
    /// </summary>
    [SerializeField] float roamingRange = 10.0f;
    /// <summary>
    /// ATTACK starts below this distance and ends above attackRange + 1, a one-metre margin that
    /// stops flicker; a buffed non-FLY range of 2 becomes 3, so attacks start under 3 m and stop
    /// beyond 4 m.
    /// </summary>
    [SerializeField] float attackRange = 2.0f;
    /// <summary>
    /// Degrees turned to each side of the starting rotation during LOOK_AROUND.
    /// </summary>
    [SerializeField] float lookAroundAngle = 60.0f;
    /// <summary>
    /// Degrees per second used by RotateTo.
    /// </summary>
    [SerializeField] float rotationSpeed = 200.0f;
    /// <summary>
    /// Pause in seconds before each of the three look-around turns.
    /// </summary>
    [SerializeField] float waitRotationTime = 1.0f;
    // If true, the buff will be randomised, else it will follow the value we set in inspector
    [SerializeField] bool isBuffedRandomised = true;
    /// <summary>
    /// Multiplied by 1.5 in Start when buffed, before life is copied from it.
    /// </summary>
    [SerializeField] float maxLife = 100.0f;
    /// <summary>
    /// Damage of each melee hit that Attack deals; buffed by 1.5.
    /// </summary>
    [SerializeField] float damages = 20.0f;
    /// <summary>
    /// Base experience awarded at death; doubled when buffed.
    /// </summary>
    [SerializeField] float expPointsAmount = 50;
    /// <summary>
    /// Sampling radius FLY enemies use in every NavMesh.SamplePosition call here; other types use
    /// 5.
    /// </summary>
    float flyingEnemyDistanceCheck = 10;

    /// <summary>
    /// Overwritten in Awake by a coin flip when isBuffedRandomised is true, and read once in Start.
    /// </summary>
    [Header("Data :")]
    [SerializeField] bool isBuffed;
    /// <summary>
    /// The materials of both renderers receive the "_DamageThreshold" and "_PlayerColor" shader
    /// values.
    /// </summary>
    [SerializeField] SkinnedMeshRenderer modelRenderer;
    [SerializeField] SkinnedMeshRenderer weaponRenderer;
    [SerializeField] EnemyTypes type;
    /// <summary>
    /// For DIST, Start replaces these with children tagged "Right_Weapon" and "Left_Weapon" when
    /// such children exist.
    /// </summary>
    [SerializeField] Enemy_Weapon rightWeapon;
    [SerializeField] Enemy_Weapon leftWeapon;

    /// <summary>
    /// These four flags make each shot or hit happen at most once per attack clip cycle;
    /// ChangeState and the clip restart in ATTACK clear them.
    /// </summary>
    bool isFirstShotFired;
    bool isSecondShotFired;
    bool isFirstHitDone;
    bool isSecondHitDone;
    int shotsFired;

    [Header("Animation")]
    [SerializeField] string runAnimationName = "Course";
    /// <summary>
    /// These strings are passed to animator.Play on layer 0 and must match the Animator's state
    /// names.
    /// </summary>
    [SerializeField] string attackAnimationName = "Attack";
    [SerializeField] string deathAnimationName = "Mort";
    /// <summary>
    /// Name of the last clip started; read by DidAnimChange.
    /// </summary>
    string currentAnimName = "";

    Rigidbody rb;

    float life;
    /// <summary>
    /// Stays -1 until the first hit; at death it is the key used to find the killer among the lobby
    /// entities.
    /// </summary>
    int lastAttackerID = -1;
    /// <summary>
    /// Set once life reaches zero; after that TakeDamage returns immediately.
    /// </summary>
    bool isDead;
    Vector3 enemyOrigin;
    EnemyStates state;
    /// <summary>
    /// Raised each time a clip is started and cleared by DidAnimChange, so each change is reported
    /// once.
    /// </summary>
    bool didAnimChange;

    [SerializeField] Animator animator;

    [Header("Timers :")]
    [SerializeField] float detectionInterval = 0.6f;

    /// <summary>
    /// Counts down in IDLE from a random 3–6 s; ROAM begins when it runs out.
    /// </summary>
    float timerIdle;
    /// <summary>
    /// Accumulates frame time; with an interval of 0.6 detection runs about every 0.6 s plus one
    /// frame.
    /// </summary>
    float detectionTimer;
    /// <summary>
    /// Set to timeWhileKnockback on each hit; while positive and the agent is disabled, Update
    /// keeps the agent off.
    /// </summary>
    float timerKnockback;
    float timeWhileKnockback = 0.5f;

    float damageReducerMinDistance = 5;
    float damageReducerPerMeter = 0.5f;

    [Header("UI :")]
    [SerializeField] bool drawGizmos;
    /// <summary>
    /// First child of the canvas tagged "Enemy_Health_Bar"; stays null if none exists, and health
    /// bar updates are then skipped.
    /// </summary>
    Image imageHealth;
    [SerializeField] DamagePopUpGenerator popUpGenerator;
    /// <summary>
    /// Scene-wide object found by name, so every enemy explodes and recolours the same instance.
    /// </summary>
    Dying_Explosion_Effect explosionEffect;

    enum EnemyLookingRotations
    {
        LEFT, RIGHT
    }

    enum ShootModes
    {
        SEMI_AUTO, BURST, AUTO
    }

    /// <summary>
    /// Type selects buff scaling, weapon lookup, sampling radius and whether the attack clip shoots
    /// or deals melee hits.
    /// </summary>
    public enum EnemyTypes
    {
        CAC, DIST, FLY
    }
    /// <summary>
    /// Sent as the attacker id with melee hits and weapon shots, and as this object's id when
    /// broadcasting damage.
    /// </summary>
    public int DamageableID { get; set; }
    /// <summary>
    /// Null until SetLobby is called; at death a null lobby means XP goes to PlayerLevel.Instance.
    /// </summary>
    public Validator<LobbyObject> lobby { get; set; }

    /// <summary>
    /// Raised from OnDestroy, so listeners hear of it after the death Destroy as well as any other
    /// destruction.
    /// </summary>
    public event Action<IDamageable> OnDestroyDamageable;

    void Awake()
    {
        // Allocated once so TargetDetection never allocates per pass.
        collidersList = new Collider[(int)ColliderListSize.SIZE];

        if (isBuffedRandomised)
        {
            // Half the time the enemy becomes buffed; this must happen before Start reads
            // isBuffed.
            isBuffed = UnityEngine.Random.value < 0.5f;
        }

        // Retrieve image health script
        Transform canvas = GetComponentInChildren<Canvas>().transform;
        // Assumes a child Canvas exists; only its direct children are searched and the first
        // tagged one wins.
        for (int i = 0; i < canvas.childCount; i++)
        {
            if (canvas.GetChild(i).CompareTag("Enemy_Health_Bar"))
            {
                imageHealth = canvas.GetChild(i).GetComponent<Image>();
                break;
            }
        }
    }
    void Start()
    {
        // The agent must be fetched here before the buff code scales its speed.
        agent = GetComponent<NavMeshAgent>();

        if (isBuffed)
        {
            // Example for a buffed non-FLY enemy with defaults: maxLife 100 → 150, damages 20 →
            // 30, attackRange 2 → 3, experience 50 → 100.
            float buffMultiplier = 1.5f;

            // FLY enemies scale and shift their canvas, model and weapon individually and leave
            // the root transform's scale untouched; other types scale the whole root.
            if (type == EnemyTypes.FLY)
            {
                Transform enemyHealthCanvas = GetComponentInChildren<Canvas>().transform;
                Transform enemyDamagePopUp = enemyHealthCanvas.Find("DamagePopUp");
                Transform flyingEnemyModel = GetComponentInChildren<Animator>().transform;
                Transform flyingEnemyWeapon = GetComponentInChildren<Enemy_Weapon>().transform;
                // CANVAS
                enemyHealthCanvas.localScale *= buffMultiplier;
                enemyDamagePopUp.position -= Vector3.up * 0.15f;
                // MODEL
                flyingEnemyModel.localScale *= buffMultiplier;
                flyingEnemyModel.position -= Vector3.up;
                // WEAPON
                flyingEnemyWeapon.localScale *= buffMultiplier;
                flyingEnemyWeapon.position += new Vector3(-0.1465f, -0.2233f, -0.0196f);
                // POSITIONS
                enemyHealthCanvas.position += Vector3.up * 0.5f;
                flyingEnemyModel.position += Vector3.up * 0.5f;
                flyingEnemyWeapon.position += Vector3.up * 0.5f;
            }
            else
            {
                transform.localScale *= buffMultiplier;
            }

            // A FLY range grows only by 1.2, so 2 becomes 2.4 instead of 3.
            if (type != EnemyTypes.FLY)
            {
                attackRange *= buffMultiplier;
            }
            else
            {
                attackRange *= 1.2f;
            }

            maxLife *= buffMultiplier;
            damages *= buffMultiplier;
            agent.speed *= buffMultiplier;
            expPointsAmount *= 2;
        }

        if (type == EnemyTypes.DIST)
        {
            // Searches every descendant; if several carry the same tag, the last one found is
            // kept.
            Transform[] array = GetComponentsInChildren<Transform>();
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] != transform)
                {
                    if (array[i].CompareTag("Right_Weapon"))
                    {
                        rightWeapon = array[i].GetComponent<Enemy_Weapon>();
                    }
                    if (array[i].CompareTag("Left_Weapon"))
                    {
                        leftWeapon = array[i].GetComponent<Enemy_Weapon>();
                    }
                }
            }
            
            if(rightWeapon == null)
            {
                Debug.Log("CAN'T FIND THE RIGHT WEAPON");
            }
            if (leftWeapon == null)
            {
                Debug.Log("CAN'T FIND THE LEFT WEAPON");
            }
        }

        // The lookup runs once per enemy in Start; if no object has that name, no explosion plays
        // and the effect is never recoloured.
        GameObject tempEffect = GameObject.Find("ExplosionModule") != null ? GameObject.Find("ExplosionModule") : null;
        if(tempEffect != null)
        {
            explosionEffect = tempEffect.GetComponent<Dying_Explosion_Effect>();
        }
        else
        {
            Debug.Log("Couldn't find the ExplosionModule effect by name in the scene !");
        }

        // Life starts at the possibly buffed maximum, which keeps the health ratio at 1.
        life = maxLife;
        state = EnemyStates.IDLE;
        // Random first look direction, fixed for this enemy's lifetime.
        startByLooking = UnityEngine.Random.Range(0, 2) == 0 ? EnemyLookingRotations.LEFT : EnemyLookingRotations.RIGHT;

        rb = GetComponent<Rigidbody>();
        mask = LayerMask.GetMask("Player_Damageable");

        // Points every child Hitbox at this enemy so hits on them reach TakeDamage.
        SetupHitboxes();
    }

    /// <summary>
    /// Acts only when the target changes, so the detection sound plays once per newly chosen
    /// target; the target must have a parent for the IDamageable lookup.
    /// </summary>
    void SetTargetValues(Transform _transform)
    {
        if (_transform != target)
        {
            target = _transform;
            targetDamageable = target.parent.GetComponentInChildren<IDamageable>();
            AudioManager.instance?.PlaySound("PlayerDetected", gameObject);
        }
    }

    /// <summary>
    /// Aim point for ranged shots: 0.8 below the target while it slides or crouches, 0.2 above
    /// otherwise; without Player_Movement it returns Vector3.zero, so the weapon aims at the world
    /// origin.
    /// </summary>
    Vector3 GetTargetAngledPosition()
    {
        Player_Movement playerMovementScript = target.parent.GetComponentInChildren<Player_Movement>();
        if (playerMovementScript != null)
        {
            Player_Movement.playerState tempState = playerMovementScript.GetPlayerState();
            if (tempState == Player_Movement.playerState.SLIDING || tempState == Player_Movement.playerState.CROUCHING)
            {
                return target.position - Vector3.up * 0.8f;
            }
            else
            {
                return target.position + Vector3.up * 0.2f;
            }
        }
        else
        {
            Debug.Log("Player_Movement script couldn't be found");
        }

        return Vector3.zero;
    }

    void Update()
    {
        if (!isActive)
        {
            // Done every inactive frame: X/Z stay frozen, coroutines stop and the state is forced
            // to IDLE; nothing below runs, including the DIE completion.
            rb.constraints = rb.constraints | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
            StopAllCoroutines();
            if(state != EnemyStates.IDLE && state != EnemyStates.DIE)
            {
                ChangeState(EnemyStates.IDLE);
            }
            return;
        }
        // Unfreezes X/Z on every active frame, undoing the inactive freeze.
        rb.constraints = rb.constraints & ~RigidbodyConstraints.FreezePositionX & ~RigidbodyConstraints.FreezePositionZ;

        if (detectionTimer < detectionInterval)
        {
            detectionTimer += Time.deltaTime;
        }
        else
        {
            detectionTimer = 0.0f;
            TargetDetection();
        }

        // After a hit the agent stays off until the knockback timer runs out; the else branch also
        // runs every frame the agent is already enabled, freeing X rotation again.
        if(!agent.enabled && timerKnockback > 0.0f)
        {
            timerKnockback -= Time.deltaTime;
        }
        else
        {
            agent.enabled = true;
            rb.constraints = rb.constraints & ~RigidbodyConstraints.FreezeRotationX;
        }

        switch (state)
        {
            case EnemyStates.IDLE:
                // IsTargetOnNavMesh calculates a full path, so this check costs a path query every
                // IDLE frame.
                if(IsTargetOnNavMesh(target))
                {
                    ChangeState(EnemyStates.CHASE);
                }
                else
                {
                    if (timerIdle > 0.0f)
                    {
                        timerIdle -= Time.deltaTime;
                    }
                    else
                    {
                        ChangeState(EnemyStates.ROAM);
                    }
                }
                break;
            case EnemyStates.ROAM:
                if (IsTargetOnNavMesh(target))
                {
                    ChangeState(EnemyStates.CHASE);
                }
                else
                {
                    // Switches to LOOK_AROUND once the roam destination is within 0.5 m and the
                    // agent has a finished path.
                    if (NavMesh.SamplePosition(transform.position, out NavMeshHit navHit, type == EnemyTypes.FLY ? flyingEnemyDistanceCheck : 5f, NavMesh.AllAreas) && agent.enabled && !agent.pathPending && agent.hasPath && agent.remainingDistance < 0.5f)
                    {
                        ChangeState(EnemyStates.LOOK_AROUND);
                    }
                }
                break;
            case EnemyStates.CHASE:
                if(target != null)
                {
                    if (IsTargetOnNavMesh(target))
                    {
                        lastKnownTargetPos = target.position;

                        // Depending of the distance and raycast, enemy can chase, look around or attack the target
                        if (IsTargetInAttackRadius)
                        {
                            // Reaching attack range is not enough: a 15 m raycast toward the
                            // target must hit a collider on the player layer before ATTACK starts;
                            // otherwise the enemy waits in CHASE without moving.
                            Vector3 direction = (lastKnownTargetPos - transform.position).normalized;
                            if (Physics.Raycast(transform.position, direction, out RaycastHit hit, 15.0f, mask))
                            {
                                ChangeState(EnemyStates.ATTACK);
                            }
                        }
                        else
                        {
                            // A complete path to the raw target position is required, then the
                            // destination is snapped to the nearest navmesh point within the
                            // sampling radius.
                            if (NavMesh.SamplePosition(lastKnownTargetPos, out NavMeshHit navHit, type == EnemyTypes.FLY ? flyingEnemyDistanceCheck : 5f, NavMesh.AllAreas))
                            {
                                if (HasCompletePath(lastKnownTargetPos))
                                {
                                    lastKnownTargetPos = navHit.position;
                                    if (agent.enabled)
                                    {
                                        agent.SetDestination(lastKnownTargetPos);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Try to check if ennemy can continue chase or go to last state
                        if (NavMesh.SamplePosition(transform.position, out NavMeshHit navHit, type == EnemyTypes.FLY ? flyingEnemyDistanceCheck : 5f, NavMesh.AllAreas))
                        {
                            // Target unreachable: keep heading to the last known position, and
                            // once within 0.5 m of it fall back to LOOK_AROUND.
                            if (HasCompletePath(lastKnownTargetPos) && agent.enabled)
                            {
                                agent.SetDestination(lastKnownTargetPos);

                                if (!agent.pathPending && agent.hasPath && agent.remainingDistance < 0.5f)
                                {
                                    ChangeState(EnemyStates.LOOK_AROUND);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // TargetDetection clears target when no player is reachable, which lands here.
                    ChangeState(EnemyStates.LOOK_AROUND);
                }

                break;
            // The look-around coroutine returns to IDLE by itself; a reachable target interrupts
            // it, because ChangeState stops all coroutines.
            case EnemyStates.LOOK_AROUND:
                if (IsTargetOnNavMesh(target))
                {
                    ChangeState(EnemyStates.CHASE);
                }
                break;
            case EnemyStates.ATTACK:
                if (target == null)
                {
                    ChangeState(EnemyStates.LOOK_AROUND);
                    break;
                }

                if (IsTargetOutOfAttackRadius)
                {
                    ChangeState(EnemyStates.CHASE);
                    break;
                }

                // Turns toward the target on the horizontal plane only; very close targets are
                // skipped to avoid a zero look vector.
                Vector3 directionToTarget = target.position - transform.position;
                if (directionToTarget.sqrMagnitude > 0.01f)
                {
                    directionToTarget.y = 0;
                    Quaternion rotationToTarget = Quaternion.LookRotation(directionToTarget);
                    // Slerp clamps its factor to 1, so an agent acceleration of 8 gives 0.8 of the
                    // remaining turn per frame and 10 or more snaps instantly.
                    transform.rotation = Quaternion.Slerp(transform.rotation, rotationToTarget, agent.acceleration * 0.1f);
                }

                // normalizedTime is the fraction of the layer-0 clip played, used to time shots
                // and hits within one cycle.
                AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                if (type == EnemyTypes.DIST || type == EnemyTypes.FLY)
                {
                    // DIST fires the right weapon at 0.3 of the clip and FLY at 0.4; a missing
                    // right weapon also blocks the DIST left shot, which needs the first shot
                    // fired.
                    if (info.normalizedTime > (type == EnemyTypes.DIST ? 0.3f : 0.4f) && !isFirstShotFired && rightWeapon != null)
                    {
                        rightWeapon.transform.LookAt(GetTargetAngledPosition());
                        rightWeapon.Shoot(DamageableID);

                        isFirstShotFired = true;
                        AudioManager.instance?.PlaySound("ShootWoodenDummy", gameObject);
                    }
                    if(type == EnemyTypes.DIST)
                    {
                        // DIST fires its second, left shot after 0.8 of the clip.
                        if (isFirstShotFired && !isSecondShotFired && info.normalizedTime > 0.8f)
                        {
                            if (leftWeapon != null)
                            {
                                leftWeapon.transform.LookAt(GetTargetAngledPosition());
                                leftWeapon.Shoot(DamageableID);

                                isSecondShotFired = true;
                                AudioManager.instance?.PlaySound("ShootWoodenDummy", gameObject);
                            }
                            else
                            {
                                Debug.Log("LEFT WEAPON COULDN'T BE FOUND");
                            }
                        }
                    }
                }
                else
                {
                    // Non-ranged types deal two hits per clip cycle, at 0.2 and 0.6, each through
                    // Attack.
                    if(!isFirstHitDone && info.normalizedTime > 0.2f)
                    {
                        isFirstHitDone = true;
                        Attack(targetDamageable);
                    }
                    if(isFirstHitDone && !isSecondHitDone && info.normalizedTime > 0.6f)
                    {
                        isSecondHitDone = true;
                        Attack(targetDamageable);
                    }
                }

                // At the end of a cycle the enemy either returns to CHASE or restarts the clip
                // from zero with cleared flags, giving another pair of shots or hits.
                if(info.normalizedTime >= 1)
                {
                    if (IsTargetOutOfAttackRadius)
                    {
                        ChangeState(EnemyStates.CHASE);
                    }
                    else
                    {
                        isFirstShotFired = false;
                        isSecondShotFired = false;

                        isFirstHitDone = false;
                        isSecondHitDone = false;

                        animator.Play(attackAnimationName, 0, 0.0f);
                        currentAnimName = attackAnimationName;
                        didAnimChange = true;
                    }
                }

                break;
            case EnemyStates.DIE:
                info = animator.GetCurrentAnimatorStateInfo(0);
                // Waits for the clip named "Mort" to finish before awarding XP and destroying the
                // enemy.
                if (info.IsName("Mort") && info.normalizedTime >= 1)
                {
                    if (explosionEffect != null)
                    {
                        explosionEffect.Explode(transform.position);
                    }
                    
                    // Experience is randomised by ±10 around the base. For example, 50 gives
                    // 40–60, and a buffed 100 gives 90–110. In a lobby it goes to the player who
                    // dealt the last hit; outside one, to the only player.
                    PlayerLevel killerLevel = lobby != null && lobby.TryGet(out LobbyObject _killerLobby) ? (_killerLobby.GetEntities().TryGetValue(lastAttackerID, out var _killer) && _killer.Item1 != null ? _killer.Item1.GetComponentInChildren<PlayerLevel>() : null) : PlayerLevel.Instance;
                    killerLevel?.AddXP(expPointsAmount + UnityEngine.Random.Range(-10f,10f));
                    
                    // Destroy triggers OnDestroy, which raises OnDestroyDamageable.
                    Destroy(gameObject);
                }
                break;
            default:
                Debug.LogWarning("Unexpected case happened in the switch case based in the \"Enemy.cs file\" -> (Update() function)");
                break;
        }
    }

    /// <summary>
    /// The navmesh check is taken before anything changes; agent calls below run only when the
    /// agent is enabled and a navmesh point lies within the sampling radius.
    /// </summary>
    void ChangeState(EnemyStates _state)
    {
        bool isNavMeshValid = NavMesh.SamplePosition(transform.position, out NavMeshHit navHit, type == EnemyTypes.FLY ? flyingEnemyDistanceCheck : 5f, NavMesh.AllAreas) && agent.enabled;

        // Ends any running look-around before the new state starts, so two coroutines never rotate
        // the enemy at once.
        StopAllCoroutines();

        isFirstShotFired = false;
        isSecondShotFired = false;

        isFirstHitDone = false;
        isSecondHitDone = false;

        switch (_state)
        {
            case EnemyStates.IDLE:
                if (isNavMeshValid)
                {
                    agent.isStopped = true;
                }
                // IDLE and ROAM start no clip, so the previous animation keeps playing.
                timerIdle = UnityEngine.Random.Range(3.0f, 6.0f);
                break;
            case EnemyStates.ROAM:
                if (isNavMeshValid)
                {
                    agent.isStopped = false;
                    // Each ROAM entry picks a fresh random destination.
                    agent.SetDestination(GetRandomPos());
                }
                break;
            case EnemyStates.CHASE:
                if (isNavMeshValid)
                {
                    agent.isStopped = false;
                }
                animator.Play(runAnimationName, 0, 0.0f);
                currentAnimName = runAnimationName;
                didAnimChange = true;
                break;
            case EnemyStates.LOOK_AROUND:
                if (isNavMeshValid)
                {
                    agent.isStopped = true;
                    agent.updateRotation = true;
                }
                animator.Play(runAnimationName, 0, 0.0f);
                currentAnimName = runAnimationName;
                didAnimChange = true;

                // Rotations are captured from the current facing, so each look-around is centred
                // on where the enemy faced on arrival.
                StartLookAround();
                break;
            case EnemyStates.ATTACK:
                if (isNavMeshValid)
                {
                    agent.isStopped = true;
                }
                animator.Play(attackAnimationName, 0, 0.0f);
                currentAnimName = attackAnimationName;
                didAnimChange = true;
                break;
            case EnemyStates.DIE:
                // Turns back on an agent that knockback disabled; isNavMeshValid was computed
                // earlier, so it still reflects the disabled agent.
                if (agent.enabled == false)
                {
                    agent.enabled = true;
                }
                if (isNavMeshValid)
                {
                    agent.isStopped = true;
                }
                if(GetComponent<Collider>() != null)
                {
                    GetComponent<Collider>().enabled = false;
                }

                // All position axes are frozen so the body stays put while the death clip plays.
                rb.constraints = rb.constraints | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
                animator.Play(deathAnimationName, 0, 0.0f);
                currentAnimName = deathAnimationName;
                didAnimChange = true;
                if(AudioManager.instance != null)
                {
                    AudioManager.instance.PlaySoundWithCallback("DieWoodenDummy", gameObject, () => { });
                }
                break;
            default:
                Debug.LogWarning("Unexpected case happened in the switch case based in the \"Enemy.cs file\" -> (ChangeState() function)");
                break;
        }

        // The new state is stored only after its entry work, including for the default branch.
        state = _state;
    }

    /// <summary>
    /// The pre-decrement gives at most 9 samples, not 10; FLY samples agent.height below itself,
    /// and if every sample misses it returns its own position, which makes ROAM end almost at once.
    /// </summary>
    Vector3 GetRandomPos()
    {
        int maxRandomIterations = 10;
        while (--maxRandomIterations > 0)
        {
            Vector2 randomPosInCircle = UnityEngine.Random.insideUnitCircle * roamingRange;
            if (NavMesh.SamplePosition(new Vector3(transform.position.x + randomPosInCircle.x, type == EnemyTypes.FLY ? transform.position.y - agent.height : transform.position.y, transform.position.z + randomPosInCircle.y), out NavMeshHit navHit, type == EnemyTypes.FLY ? flyingEnemyDistanceCheck : 5f, NavMesh.AllAreas))
            {
                return navHit.position;
            }
        }

        return transform.position;
    }

    private void StartLookAround()
    {
        // Example: facing 0° with lookAroundAngle 60 gives left −60° and right +60° around that
        // facing.
        initialRotationAngle = transform.rotation;
        leftRotationAngle = initialRotationAngle * Quaternion.Euler(0.0f, -lookAroundAngle, 0.0f);
        rightRotationAngle = initialRotationAngle * Quaternion.Euler(0.0f, lookAroundAngle, 0.0f);
        lookAroundCoroutine = StartCoroutine(LookLeftRight());
    }

    /// <summary>
    /// With angle 60, speed 200 and wait 1, the turns take 0.3 s, 0.6 s (a 120° swing) and 0.3 s,
    /// so the sequence lasts about 4.2 s before IDLE.
    /// </summary>
    IEnumerator LookLeftRight()
    {
        // Start by looking in the direction of the leftRotationAngle or rightRotationAngle (random choice)
        Quaternion wantedRotation = startByLooking == EnemyLookingRotations.LEFT ? leftRotationAngle : rightRotationAngle;

        // The left rotation is the first one, so if no delay is sent, he will immediately look on the left if left is the first one
        yield return new WaitForSeconds(waitRotationTime);

        // Rotate to the first desired angle
        yield return StartCoroutine(RotateTo(wantedRotation));

        // Wait for the other rotation to start after a certain amount of time
        yield return new WaitForSeconds(waitRotationTime);

        // Choose want rotation are wanted by the enemy
        wantedRotation = startByLooking == EnemyLookingRotations.LEFT ? rightRotationAngle : leftRotationAngle;

        // Rotate to the second desired angle
        yield return StartCoroutine(RotateTo(wantedRotation));

        // Wait to face the first direction after a certain amount of time
        yield return new WaitForSeconds(waitRotationTime);

        // Finish by returning to the initial rotation angle
        yield return StartCoroutine(RotateTo(initialRotationAngle));

        // Just to be safe set the variable to null
        lookAroundCoroutine = null;

        ChangeState(EnemyStates.IDLE);
    }

    IEnumerator RotateTo(Quaternion _wantedRotation)
    {
        // Stops once within 0.5° and does not snap to the exact rotation.
        while (Quaternion.Angle(transform.rotation, _wantedRotation) > 0.5f)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, _wantedRotation, rotationSpeed * Time.deltaTime);
            yield return null;
        }
    }

    /// <summary>
    /// Partial or invalid paths count as unreachable; detection, chasing and every target check
    /// rely on this.
    /// </summary>
    bool HasCompletePath(Vector3 _targetPos)
    {
        NavMeshPath path = new NavMeshPath();
        return NavMesh.CalculatePath(transform.position, _targetPos, NavMesh.AllAreas, path) && path.status == NavMeshPathStatus.PathComplete;
    }

    void OnDrawGizmos()
    {
        if (!drawGizmos) return;

        if (isTargetInViewRange)
        {
            Gizmos.color = new Color(1.0f, 0.0f,0.0f, 0.2f);
        }
        else
        {
            Gizmos.color = new Color(0.0f, 0.0f, 1.0f, 0.2f);
        }

        if(type != EnemyTypes.FLY)
        {
            // Sphere centre is half the agent height above the pivot, or half the BoxCollider
            // height for FLY, and its radius is attackRange.
            enemyOrigin = transform.position + Vector3.up * GetComponentInChildren<NavMeshAgent>().height / 2;
        }
        else
        {
            enemyOrigin = transform.position + Vector3.up * GetComponentInChildren<BoxCollider>().bounds.size.y / 2;
        }
        Gizmos.DrawSphere(enemyOrigin, attackRange);
    }

    public void TakeDamage(float _amount, Vector3 _dir, int _attackerID, bool _broadcast, bool isPlayer = false, bool _isInHead = false)
    {
        // Dead enemies ignore damage, and inactive ones do too unless canStillShowDamage is set.
        if ((!isActive && !canStillShowDamage) || isDead)
            return;

        if (!isActive && canStillShowDamage)
        {
            if (popUpGenerator != null)
            {
                popUpGenerator.CreatePopUp(((int)_amount).ToString(), _isInHead ? Color.orange : Color.white);
            }
            return;
        }

        // Life may go below zero; example: maxLife 150 and a 30 hit from full give 120, a fill of
        // 0.8 and a damage threshold of 0.2.
        life -= _amount;
        lastAttackerID = _attackerID;
        if(imageHealth != null)
        {
            imageHealth.fillAmount = life / maxLife;
        }
        if(modelRenderer != null)
        {
            // The higher the value the bigger the effect
            for (int i = 0; i < modelRenderer.materials.Length; i++)
            {
                // Accessing materials gives this renderer its own material instances, so the
                // effect shows on this enemy only.
                modelRenderer.materials[i].SetFloat("_DamageThreshold", 1 - (life / maxLife));
            }
        }
        if (weaponRenderer != null)
        {
            // The higher the value the bigger the effect
            for (int i = 0; i < weaponRenderer.materials.Length; i++)
            {
                weaponRenderer.materials[i].SetFloat("_DamageThreshold", 1 - (life / maxLife));
            }
        }
        if (popUpGenerator != null)
        {
            popUpGenerator.CreatePopUp(((int)_amount).ToString(), _isInHead ? Color.orange : Color.white);
        }

        // Sound
        if (AudioManager.instance != null)
        {
            AudioManager.instance.PlaySound("HurtWoodenDummy", gameObject);
        }

        // Only calls with _broadcast set are sent on to the lobby.
        if (_broadcast)
        {
            BroadcastDamages(_attackerID, _amount, life, _dir);
        }

        // ADD KNOCK BACK
        rb.AddForce(_dir * -(_amount * 5), ForceMode.Acceleration);
        // The push is against _dir at 5 per damage point, so 20 damage gives an acceleration of
        // 100; the agent is disabled so it does not cancel the push until Update re-enables it.
        agent.enabled = false;
        timerKnockback = timeWhileKnockback;
        rb.constraints = rb.constraints | RigidbodyConstraints.FreezeRotationX;

        // Death is entered once, because isDead makes later calls return at the top.
        if (life <= 0.0f)
        {
            isDead = true;
            // Going to state Die
            ChangeState(EnemyStates.DIE);
            return;
        }
    }

    /// <summary>
    /// Null targets are ignored; only CAC enemies deal damage here, and the hit direction uses
    /// target, which must then be non-null.
    /// </summary>
    public void Attack(IDamageable _target)
    {
        if (_target == null)
        {
            return;
        }
        targetDamageable = _target;

        if (type == EnemyTypes.CAC)
        {
            // Sound
            if(AudioManager.instance != null)
            {
                AudioManager.instance.PlaySound("AttackWoodenDummy", gameObject);
            }
            // A Player_Health target is told the attacker colour is red before the damage is
            // applied.
            if (_target is Player_Health)
            {
                ((Player_Health)_target).ennemyColor = Color.red;
            }
            // The hit is sent with broadcast on and the head-hit flag off.
            _target.TakeDamage(damages, (target.position - transform.position).normalized, DamageableID, true, false, false);
        }
    }

    /// <summary>
    /// Virtual so subclasses can extend it, but overrides must call it to keep the event raised.
    /// </summary>
    protected virtual void OnDestroy()
    {
        // Notify listeners that this Damageable is destroyed
        OnDestroyDamageable?.Invoke(this);
    }

    // New methods for preventing the enemies from entering a patrol state when the target is close enough
    public void TargetDetection()
    {
        // Each pass starts from no target, so a player who left the sphere or became unreachable
        // is dropped.
        isTargetInViewRange = false;
        Transform _targetToAttack = null;
        float minDist = Mathf.Infinity;

        int colliderSize;

        // Look in a 50 meters radius, and store the colliders in an array that we are passing
        colliderSize = Physics.OverlapSphereNonAlloc(transform.position, 50, collidersList, mask);

        // Go through all the colliders caught in the radius
        for (int i = 0; i < colliderSize; i++)
        {
            // Distance is measured to the collider's transform; the costly path check runs only
            // for candidates closer than the best so far.
            Transform _target = collidersList[i].transform;
            float dist = Vector3.Distance(transform.position, _target.position);
            // The closest target, we keep track of him
            if (dist < minDist && IsTargetOnNavMesh(_target))
            {
                minDist = dist;
                _targetToAttack = _target;
            }
        }

        // If we detect a player in range we are setting him as our target
        if (_targetToAttack != null)
        {
            // Setting an unchanged target does nothing, so the detection sound does not repeat.
            SetTargetValues(_targetToAttack);
            isTargetInViewRange = true;
        }
        else
        {
            // Nobody left in range: the enemy no longer chases the one it saw last.
            target = null;
        }
    }

    /// <summary>
    /// Null means not reachable; otherwise reachability is a complete navmesh path from the enemy.
    /// </summary>
    bool IsTargetOnNavMesh(Transform _transform)
    {
        if (_transform != null)
        {
            if (HasCompletePath(_transform.position))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Both are false when target is null, so neither enters nor leaves ATTACK on their own.
    /// </summary>
    bool IsTargetInAttackRadius => target != null && Vector3.Distance(transform.position, target.position) < attackRange;
    bool IsTargetOutOfAttackRadius => target != null && Vector3.Distance(transform.position, target.position) > attackRange + 1;

    bool IsBurstFinished => shotsFired >= 3;

    /// <summary>
    /// Can be negative after an overkill hit.
    /// </summary>
    public float GetHealth()
    {
        return life;
    }
    public float GetMaximumHealth()
    {
        return maxLife;
    }

    /// <summary>
    /// Tints both renderers and the shared explosion effect with the team colour, so the last enemy
    /// to update sets the explosion colour for all.
    /// </summary>
    protected override void OnColorUpdated(Color newColor)
    {
        if(modelRenderer != null)
        {
            for (int i = 0; i < modelRenderer.materials.Length; i++)
            {
                modelRenderer.materials[i].SetColor("_PlayerColor", newColor);
            }
        }
        if (weaponRenderer != null)
        {
            for (int i = 0; i < weaponRenderer.materials.Length; i++)
            {
                weaponRenderer.materials[i].SetColor("_PlayerColor", newColor);
            }
        }
        // Effect
        if (explosionEffect != null)
        {
            // These lookups assume the explosion object has MeshRenderer and
            // ParticleSystemRenderer children.
            explosionEffect.GetComponentInChildren<MeshRenderer>().material.SetColor("_PlayerColor", newColor);
            explosionEffect.GetComponentInChildren<ParticleSystemRenderer>().material.SetColor("_Color", newColor);
            explosionEffect.GetComponentInChildren<ParticleSystemRenderer>().trailMaterial.SetColor("_Color", newColor);
        }
    }

    /// <summary>
    /// Called from Start, so hitboxes added later are not linked.
    /// </summary>
    public void SetupHitboxes()
    {
        Hitbox[] hitboxes = GetComponentsInChildren<Hitbox>();

        foreach(Hitbox _hitbox in hitboxes)
        {
            _hitbox.healthScript = this;
        }
    }

    public void SetLobby(LobbyObject _lobby)
    {
        // The validator is created once and kept; a null lobby invalidates it instead of setting
        // the field back to null.
        if(lobby == null)
            lobby = new Validator<LobbyObject>();

        if (_lobby != null)
        {
            lobby.Set(_lobby, true);
            return;
        }
        lobby.Invalidate();
    }

    /// <summary>
    /// Sends nothing when no lobby was set or it is no longer valid; the health sent is the value
    /// already lowered by TakeDamage.
    /// </summary>
    public void BroadcastDamages(int _attacker, float _damages, float _health, Vector3 _dir)
    {
        if (lobby != null)
        {
            if (lobby.TryGet(out LobbyObject _lobby))
            {
                _lobby.SendDamages(_attacker, DamageableID, _damages, _health, _dir, -1);

                Logs.WriteLog(Logs.IMPORTANCE_LEVEL.MEDIUM, "ENEMY", "Broadcasting damages. [id={0}, damages={1}, health={2}]", DamageableID, _damages, _health);
            }
        }
    }

    /// <summary>
    /// One-shot report: two clip changes between polls are reported once, with the latest name.
    /// </summary>
    public bool DidAnimChange(out string _name)
    {
        _name = currentAnimName;
        if (didAnimChange)
        {
            didAnimChange = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reflects the final value chosen in Awake or set in the inspector.
    /// </summary>
    public bool IsBuffed()
    {
        return isBuffed;
    }
}
