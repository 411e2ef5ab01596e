using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Online.Client;
using Online.Shared.Game;
using Online.Shared.Networking;
using Online.Shared.Utils;

using TMPro;

using Unity.AI.Navigation;

using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.UI;

using ID = Online.Shared.Utils.ID;

/// <summary>
/// Health of a player or training dummy. A lethal hit either removes the player for good or starts
/// a timed respawn that three timers drive in Update. Damage can be reported to the lobby.
/// </summary>
public class Player_Health : MonoBehaviour, IDamageable
{
    [Space, SerializeField] private PlayerStats stats;
    [Header("Main Variables"), SerializeField] private float playerHealth = 100;
    [SerializeField] private float playerMaxHealth = 100;
    [SerializeField] private Image imageRespawn;
    [SerializeField] private TMP_Text[] textsRespawn;

    [Header("Tuto Variables"), SerializeField] private RagdollHandler rh;
    [SerializeField] private NavMeshSurface navMeshSurface;
    [SerializeField] private NavMeshAgent navMeshAgent;

    // Dummy toggle variables
    public bool isDummy;
    [Space] private InputAction healthAction;

    // Timer crée pour la durée de l'animation du ragdoll avant la destruction du player.
    private float timer;

    public int DamageableID { get; set; }
    public Validator<LobbyObject> lobby { get; set; }

    public delegate void UpdateHealth(float amount, Vector3 dir, Color color);
    public UpdateHealth healthDelegate;

    public delegate void Die();
    public Die dieDelegate;

    public delegate void DieRespawn();
    public DieRespawn dieRespawnDelegate;

    public Color ennemyColor;

    /// <summary>
    /// A value of -2 means the phase is idle. Each phase only advances while its timer is inside
    /// its own window, so the three run one after another.
    /// </summary>
    private float timerRespawn = -2f;
    private float timerRespawnText = -2f;
    private float timerRespawnAll = -2f;

    /// <summary>
    /// This is applied to localPosition, so it is relative to the parent transform.
    /// </summary>
    public Vector3 respawnPos = Vector3.up;

    public event System.Action<IDamageable> OnDestroyDamageable;

    private void Start()
    {
        if (!isDummy)
        {
            // Starts the shader transition well below the -1..1 range the respawn timers feed it.
            imageRespawn?.material.SetFloat("_TimerTransition", -10);
            if (TeamColorManager.instance != null)
                imageRespawn?.material.SetColor("_Color", TeamColorManager.instance.playerColor);

        }

        if (rh != null)
        rh.OnRagdollTriggered += OnRagdoll;

        // Only the maximum comes from stats. Current health keeps its serialized starting value.
        playerMaxHealth = stats.GetValue(StatType.HEALTH);
    }

    private bool diedForReal = false;

    private bool canRespawn = true;

    public void SetupZoneInfo(Zone_Manager zone)
    {
        // After the zone indication fires, the next lethal hit is permanent until EnableRespawn is
        // called.
        zone.indicationDelegate += DisableRespawn;
    }

    private bool ragdollActive;
    private void Update()
    {
        //Debug variable
        //If we press the health modif button and the script is on (it shouldn't be anywhere but in dummy but well) editing the currentHealth variable by 10 and updating the visual.
        if (healthAction != null && healthAction.WasPressedThisFrame() && !isDummy)
        {
            // Debug heal is not clamped to the maximum, so health can exceed it.
            playerHealth += 10;
            healthDelegate?.Invoke(playerHealth / playerMaxHealth, Vector3.zero, ennemyColor);
        }

        /// Ragdoll Timer
        /// When ragdoll is one
        if (ragdollActive)
        {
            // Wait for 2 seconds
            timer += Time.deltaTime;
            // The ragdoll stays visible for 2 seconds before the object is destroyed.
            if (timer >= 2f)
            {
                // Timer reset for global use
                timer = 0;

                Destroy(gameObject);

            }
        }

        RespawnRoutine();
    }

    public void DisableRespawn()
    {
        canRespawn = false;
    }

    public void EnableRespawn()
    {
        canRespawn = true;
    }

    private void RespawnRoutine()
    {
        // Phase 1 runs from -0.9, set by DieByBots, up to 1. It feeds the shader transition for
        // about 1.9 s.
        if(timerRespawn >= -1f && timerRespawn < 1f)
        {
            timerRespawn += Time.deltaTime;
            imageRespawn?.material.SetFloat("_TimerTransition", timerRespawn);
            if(timerRespawn >= 1f)
            {
                // Starting the text phase at 0.1 means the texts fade in over about 0.9 s.
                timerRespawnText = 0.1f;
            }
        }
        
        // Phase 2 fades the respawn texts in.
        if(timerRespawnText >= 0f && timerRespawnText < 1f)
        {
            timerRespawnText += Time.deltaTime;
            foreach(TMP_Text text in textsRespawn)
            {
                text.alpha = timerRespawnText;
            }
            if(timerRespawnText >= 1f)
            {
                // The timer leaves the [0,1) window on this frame, so the coroutine starts only
                // once per death.
                StartCoroutine(RespawnCoroutine());
            }
        }

        // Phase 3 counts down from 0.9, set after respawn, until it drops to -2.
        if (timerRespawnAll <= 1f && timerRespawnAll > -2)
        {
            timerRespawnAll -= Time.deltaTime;
            imageRespawn?.material.SetFloat("_TimerTransition", timerRespawnAll);
            // The texts follow the timer only while it is at or above -1. Below that, only the
            // shader value keeps moving.
            if(timerRespawnAll >= -1)
            {
                foreach (TMP_Text text in textsRespawn)
                {
                    text.alpha = timerRespawnAll;
                }
            }
        }
    }

    IEnumerator RespawnCoroutine()
    {
        yield return new WaitForSeconds(2f);
        // A respawn restores the maximum, whatever the lethal hit took beyond zero.
        playerHealth = playerMaxHealth;
        healthDelegate?.Invoke(playerHealth / playerMaxHealth, Vector3.zero, ennemyColor);
        dieRespawnDelegate?.Invoke();
        // The localPosition is set after the health update and the respawn callback.
        transform.localPosition = respawnPos;
        timerRespawnAll = 0.9f;
    }

    public void TakeDamage(float _amount, Vector3 _dir, int _attackerID, bool _broadcast, bool isPlayer = false, bool _isInHead = false)
    {
        // If the entity is already dead, do nothing
        if (IsDead()) return;

        //Play sound when Hurt
        if(AudioManager.instance != null)
        AudioManager.instance.PlaySound("Hurt", gameObject, true);

        // Update health value
        playerHealth -= _amount;

        // If this isn't a dummy then that ends here
        // Otherwise the dummy should handle its own state from target to respawn
        if (!isDummy)
        {
            // Update health visual
            healthDelegate?.Invoke(playerHealth / playerMaxHealth, new Vector2(_dir.x, _dir.z), ennemyColor);

            // If this new hit killed the entity
            if (playerHealth <= 0)
            {

                // Only non-dummies reach here. Dead entities returned early above, so this runs
                // once per life.
                if (AudioManager.instance != null)
                    AudioManager.instance.PlaySound("Die", gameObject, true);
                /// Check if the attacker was a player
                /// Attacker ID is negative if the turret killed the player
                /// If it's a player, then we want to ACTUALLY kill the entity (check isPlayer because the local player send the packet directly, checking the ID won't work since the server isn't going to give it back to them)
                if (((ID.CheckEntityID(_attackerID, false) && ID.GetEntityType(_attackerID) == ID.EntityType.Player) || isPlayer || !canRespawn))
                {
                    // Permanent death frees the cursor for menus and disables the object together
                    // with the hands.
                    diedForReal = true;
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                    if(AudioManager.instance != null)
                    AudioManager.instance.PlaySound("LoseParty", gameObject, true);
                    dieDelegate?.Invoke();
                    Debug.Log("AAAAAAAAAAAAAAAAAAAA");
                    gameObject.SetActive(false);
                    hands?.SetActive(false);
                }
                else
                {
                    // Every other lethal hit goes through the timed respawn sequence.
                    DieByBots();
                }
            }
        }
        else if (IsDead())
        {
            // A dead dummy ragdolls. OnRagdoll then destroys it 2 seconds later.
            navMeshSurface.enabled = false;
            navMeshAgent.enabled = false;
            rh.Ragdoll(Vector3.forward, 1);
        }

        // If we have to broadcast the new value of this.health to other clients & the server
        // This check should still exist because there are cases where the new health value has to be broadcasted
        // with or without new damages, such as after healing
        if (_broadcast)
            BroadcastDamages(_attackerID, _amount, playerHealth, _dir);
    }

    public float GetHealth()
    {
        return playerHealth;
    }

    public float GetMaximumHealth()
    {
        return playerMaxHealth;
    }

    private void DieByBots()
    {
            Debug.Log("DiedByBot");

        // -0.9 lies inside phase 1's [-1,1) window, which starts the respawn sequence.
        timerRespawn = -0.9f;
    }

    [ContextMenu("Die Debug")]
    public void DieDebug()
    {
        // Deals exactly the maximum health, so it kills from full health. Attacker -1 and no
        // broadcast.
        TakeDamage(playerMaxHealth, Vector3.zero, -1, false);
    }

    public bool IsDead()
    {
        return playerHealth <= 0;
    }

    public bool IsReallyDead()
    {
        return diedForReal;
    }

    public void SetStats(PlayerStats _stats)
    {
        stats = _stats;
    }

    /// <summary>
    /// Heal the damageable, to use with caution as it will broadcast the new health value, this method SHOULD only be used for non-periodic healing
    /// </summary>
    /// <param name="amount">The amount in health to add to the damageable's health</param>
    /// <param name="sound"></param>
    public void Heal(float amount, string sound = "Health_Mini")
    {
        // There is no need to trigger damages if the amount is clamped to 0
        if (IsDead()) return;

        // Only local health and its visual change here. Nothing is sent to the lobby. Health is
        // capped at the maximum.
        if(AudioManager.instance != null)
        AudioManager.instance.PlaySound(sound, gameObject, true);

        // Update health value like TakeDamage(), but reversed
        playerHealth = Mathf.Min(playerHealth + amount, playerMaxHealth);

        healthDelegate?.Invoke(playerHealth / playerMaxHealth, Vector3.zero, ennemyColor);
    }

    [SerializeField] private GameObject hands;
    public void SetLobby(LobbyObject _lobby)
    {
        // The validator is created on first use. Passing null invalidates it, so later broadcasts
        // are skipped.
        if (lobby == null) lobby = new();

        if (_lobby != null)
        {
            lobby.Set(_lobby, true);
            return;
        }

        lobby.Invalidate();
    }

    /// <summary>
    /// Broadcast the damages to the server and all clients so that any client front this one updates this damageable's health accordingly
    /// </summary>
    /// <param name="_attackerID"></param>
    /// <param name="_damages"></param>
    /// <param name="_health"></param>
    /// <param name="_dir"></param>
    public void BroadcastDamages(int _attackerID, float _damages, float _health, Vector3 _dir)
    {
        LobbyObject lobby;

        // We should use a validator instead of a Lobby object
        // In case the Lobby is invalidated with the Damageable still accessing its reference, the update won't be sent
        // This can happen on local player, local physics, or any unparented entity
        if (this.lobby != null && this.lobby.TryGet(out lobby))
        {
            // Absolute health is sent alongside the damage so receivers can set the value rather
            // than add to it.
            Logs.WriteLog(Logs.IMPORTANCE_LEVEL.HIGH, "PLAYER", "Broadcasting damages. [id={0}, damages={1}, health={2}]", DamageableID, _damages, _health);
            // Tell the server about those damages, we have to pass the damages because we can't tell it to ADD this amount to the old one, we have to tell it to SET the CURRENT value
            lobby.SendDamages(_attackerID, DamageableID, _damages, _health, _dir);

            // If the new health is 0 or lower, then the entity is flagged as dead
            // We have to actually kill the local entity
            if (_health <= 0)
                lobby.KillPlayer(_attackerID, DamageableID);
        }
    }

    void OnRagdoll()
    {
        ragdollActive = true;
    }
}
