/*
 * Runs a shrinking safe zone. InitZone places and sizes the zone object and hands its centre and
 * diameter to the paint shader. Update then counts down a preparation phase and afterwards shrinks
 * the zone over the closing time, reporting both timers through zoneTimerDelegate. Trigger exit
 * and enter keep a list of players outside, and a once-per-second coroutine damages them. With
 * playerHealth set, damage is dealt locally and the zone resets on respawn; without it, the local
 * player's damage is sent to the server.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Zone_Manager : MonoBehaviour
{
    /// <summary>
    /// Captured by InitZone; this is the fixed base for the shrink interpolation and for GetCenter.
    /// </summary>
    Vector3 startPos = Vector3.zero;
    float startRadius = 0;

    private float prepPhaseTimer = 0;
    private float zonePhaseTimer = 0;
    /// <summary>
    /// Kept so the closing fraction can be computed as the timer runs down.
    /// </summary>
    private float zonePhaseTimerMax;

    [SerializeField] private float zoneDamage;

    [SerializeField] private Material zonePaintMat;
    private bool zoneInit = false;
    private bool canDealDamage = true;
    /// <summary>
    /// GameLoop_Manager may assign this; InitZone searches the scene only when the list is empty.
    /// </summary>
    public List<Player_Health> players = new List<Player_Health>();
    private List<Player_Health> playersOut = new List<Player_Health>();

    public delegate void UpdateTimerZone(float _timer);
    public UpdateTimerZone zoneTimerDelegate;
    public delegate void ZoneIndication();
    public ZoneIndication indicationDelegate;

    [SerializeField] private bool debug = false;
    /// <summary>
    /// Its presence selects the mode: world position, local damage and reset on respawn, versus
    /// local position and server damage.
    /// </summary>
    [SerializeField] private Player_Health playerHealth;

    private bool didPrevention = false;
    private bool zoneMovingStarted = false;

    public void InitZone(Vector3 _startPos, float _startRadius, float _prepPhaseTimer, float _zonePhaseTimer)
    {
        // search players if not assigned
        if(players.Count == 0)
        {
            Player_Health[] playersList = FindObjectsByType<Player_Health>(FindObjectsSortMode.None);
            players = playersList.ToList();
        }

        // give var
        startPos = _startPos;
        startRadius = _startRadius;

        prepPhaseTimer = _prepPhaseTimer;
        zonePhaseTimer = _zonePhaseTimer;
        zonePhaseTimerMax = _zonePhaseTimer;

        // activate zone
        GetComponent<Renderer>().enabled = true;

        // resize
        transform.localScale = Vector3.one * startRadius * 2;

        // tp to pos center, before the shader reads the place
        transform.position = startPos;

        // send shader datas
        if (playerHealth)
        {
            zonePaintMat.SetVector("_Vector3", transform.position);
        }
        else
        {
            zonePaintMat.SetVector("_Vector3", transform.localPosition);
        }
        // _Distance receives the diameter. A start radius of 50 gives 100.
        zonePaintMat.SetFloat("_Distance", transform.localScale.x);

        // activate script
        zoneInit = true;

        // Without a preparation the zone closes at once, and Update never ends a prep phase: warn now.
        if (prepPhaseTimer <= 0) indicationDelegate?.Invoke();
    }

    public void ResetZone()
    {
        // Stops Update's zone work but leaves scale and timers as they are; zone behaviour resumes
        // only when InitZone is called again.
        zoneInit = false;
        playersOut.Clear();
        zoneMovingStarted = false;
        didPrevention = false;

        AudioManager.instance?.StopSound("ZoneMovement", gameObject);

        zonePaintMat.SetVector("_Vector3", Vector3.zero);
        // Shader centred at the origin with distance 500.
        zonePaintMat.SetFloat("_Distance", 500f);

        // reset les valeurs ‡ leur etat initial
    }

    private void OnApplicationQuit()
    {
        ResetZone();
    }

    private void Start()
    {
        if (playerHealth)
        {
            // This player's death and respawn clears the zone for them.
            playerHealth.dieRespawnDelegate += ResetZone;
        }
    }

    void Update()
    {
        if (zoneInit)
        {
            if (canDealDamage)
            {
                // canDealDamage lets only one damage coroutine run at a time, so damage ticks once
                // per second.
                StartCoroutine(DamageOutsiders());
            }

            // Closing timer
            if (prepPhaseTimer > 0)
            {
                prepPhaseTimer -= Time.deltaTime;
                zoneTimerDelegate?.Invoke(prepPhaseTimer);
                // didPrevention is cleared only by ResetZone, so the 5-second warning plays once
                // per reset.
                if(!didPrevention && prepPhaseTimer <= 5)
                {
                    didPrevention = true;
                    AudioManager.instance?.PlaySound("TimerLastTime", gameObject, true);
                }
                // FermetureZone
                if (prepPhaseTimer <= 0)
                {
                    AudioManager.instance?.PlaySound("ZoneBegin", gameObject, true);
                    AudioManager.instance?.PlaySound("ZoneMovement", gameObject);
                    indicationDelegate?.Invoke();
                }
            }
            // Zone movement
            else if (prepPhaseTimer <= 0)
            {
                if (zonePhaseTimer >= 0)
                {
                    // Close the zone
                    transform.localScale = Vector3.Lerp(Vector3.one * startRadius * 2, new Vector3(0, 0, startRadius * 2), 1 - (zonePhaseTimer / zonePhaseTimerMax));
                    zonePhaseTimer -= Time.deltaTime;

                    // send shader datas
                    zonePaintMat.SetFloat("_Distance", transform.localScale.x);

                    // Update UI
                    zoneTimerDelegate?.Invoke(zonePhaseTimer);

                    if (!zoneMovingStarted)
                    {
                        // On the first closing frame, ZoneBegin plays at the zone's position and
                        // ZoneMovement plays again.
                        zoneMovingStarted = true;
                        AudioManager.instance?.PlaySoundAtLocation("ZoneBegin", transform.position);
                        AudioManager.instance?.PlaySound("ZoneMovement", gameObject);
                    }
                }
            }
        }
        // Debug overrides the shader every frame with the start position, even before InitZone.
        if (debug)
        {
            zonePaintMat.SetVector("_Vector3", startPos);
            zonePaintMat.SetFloat("_Distance", transform.localScale.x);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        foreach (Player_Health player in players)
        {
            // A match needs the collider on the same object as Player_Health; a collider on a
            // child does not count.
            if (other.gameObject == player.gameObject)
            {
                // player is out
                playersOut.Add(player);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        bool remove = false;
        int index = 0;
        foreach (Player_Health player in playersOut)
        {
            if (other.gameObject == player.gameObject)
            {
                // player is back
                remove = true;
                break;
            }
            index++;
        }
        if (remove)
        {
            playersOut.RemoveAt(index);
        }
    }

    IEnumerator DamageOutsiders()
    {
        canDealDamage = false;
        // The list is read after the wait, so a player back inside within that second takes no
        // damage.
        yield return new WaitForSeconds(1);
        // Do damages
        foreach (Player_Health player in playersOut)
        {
            // Without playerHealth, the local player being outside triggers a SendZoneDamages call
            // instead of local damage: the server charges it to the sender.
            if (!playerHealth)
            {
                // Only entries carrying a Player_Controller send, one request for each such entry.
                if (player.TryGetComponent(out Player_Controller _))
                    Online.Client.NetworkClient.GetInstance().SendZoneDamages(zoneDamage);
            }
            else
            {
                player.TakeDamage(zoneDamage, Vector3.zero, Online.Shared.Utils.ID.ZONE_ID, false);
            }
        }
        canDealDamage = true;
    }

    public float GetRadius()
    {
        // InitZone sets this scale to twice the start radius, so the value returned is a diameter.
        return transform.localScale.x;
    }

    public Vector3 GetCenter()
    {
        // Returns the fixed start position rather than the object's current position.
        return startPos;
    }
}
