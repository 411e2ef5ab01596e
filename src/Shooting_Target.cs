/*
 * Range target that takes damage. TakeDamage lowers life, clamped to its range, and updates the
 * fill bar and a damage pop-up. At zero it either hides the target for one second and restores it,
 * or hides it for good, depending on Range_Behaviour's respawn flag. Start hands this script to
 * the child Hitbox as its health script. Once a lobby is set through SetLobby, damage is also sent
 * out through it.
 */
using System.Collections;
using System.Collections.Generic;
using Online.Shared.Game;
using Online.Shared.Utils;
using UnityEngine;
using UnityEngine.UI;

public class Shooting_Target : MonoBehaviour, IDamageable
{
    /// <summary>
    /// Raised only from Die, not when the target respawns.
    /// </summary>
    public event System.Action<IDamageable> OnDestroyDamageable;

    [SerializeField] 
    private float maxLife = 100;
    [SerializeField] 
    private Image imageHealth;
    [SerializeField] 
    private DamagePopUpGenerator popUpGenerator;
    [SerializeField] 
    private GameObject[] panel;

    private float life;
    private bool isDead;
    
    
    public int DamageableID { get; set; }
    public Validator<LobbyObject> lobby { get; set; } // only for online

    private void Start()
    {
        life = maxLife;
        // GetComponentInChildren also searches this object; if no Hitbox is found, Start throws.
        GetComponentInChildren<Hitbox>().healthScript = this;
    }
    
    public void TakeDamage(float _amount, Vector3 _dir, int _attackerID, bool _broadcast, bool isPlayer = false, bool _isInHead = false)
    {
        // While dead, including the one-second respawn wait, hits are ignored, so they are neither
        // shown nor broadcast.
        if (isDead)
        {
            return;
        }

        // Clamping keeps life in [0, maxLife]; e.g. 30 life taking 50 damage ends at 0, not -20,
        // and the bar shows empty.
        life -= _amount;
        life = Mathf.Clamp(life, 0, maxLife);

        if (imageHealth != null)
        {
            imageHealth.fillAmount = life / maxLife;
        }
        
        if(popUpGenerator != null)
        {
            // The pop-up shows the damage requested, not the life actually lost, so overkill still
            // shows its full value; head hits are orange.
            popUpGenerator.CreatePopUp(_amount.ToString("0"), _isInHead ? Color.orange : Color.white);
        }
        
        if (life <= 0)
        {
            isDead = true;

            // Range_Behaviour.instance must exist here, and its flag is read at the moment of
            // death.
            if (Range_Behaviour.instance.isRespawn)
            {
                Respawn();
            }
            else
            {
                Die();
            }
        }
        
        if (_broadcast)
        {
            // Runs after the death handling, so the health sent is the clamped value, 0 on a kill.
            BroadcastDamages(_attackerID, _amount, life, _dir);
        }
    }

    public float GetHealth()
    {
        return life;
    }
    public float GetMaximumHealth()
    {
        return maxLife;
    }

    private void Die()
    {
        OnDestroyDamageable?.Invoke(this);

        // Die and RespawnCoroutine look up the same three components: the first MeshRenderer and
        // first BoxCollider in children, and the MeshCollider on this object.
        MeshRenderer meshRenderer = gameObject.GetComponentInChildren<MeshRenderer>();
        BoxCollider headCollider = gameObject.transform.GetComponentInChildren<BoxCollider>();
        MeshCollider collider = gameObject.GetComponent<MeshCollider>();
        
        meshRenderer.enabled = false;
        headCollider.enabled = false;
        collider.enabled = false;

        // Here imageHealth must be assigned, unlike in TakeDamage, where null is allowed.
        imageHealth.gameObject.SetActive(false);

        for (int i = 0; i < panel.Length; i++)
        {
            panel[i].SetActive(false);
        }
    }

    private void Respawn()
    {       
        StartCoroutine(RespawnCoroutine());
    }

    private IEnumerator RespawnCoroutine()
    {
        MeshRenderer meshRenderer = gameObject.GetComponentInChildren<MeshRenderer>();
        BoxCollider headCollider = gameObject.transform.GetComponentInChildren<BoxCollider>();
        MeshCollider collider = gameObject.GetComponent<MeshCollider>();

        meshRenderer.enabled = false;
        headCollider.enabled = false;
        collider.enabled = false;

        imageHealth.gameObject.SetActive(false);

        for (int i = 0; i < panel.Length; i++)
        {
            panel[i].SetActive(false);
        }
       
        // isDead stays true during this wait, so the hidden target takes no hits; life and isDead
        // are reset together afterwards.
        yield return new WaitForSeconds(1f);
        life = maxLife;
        isDead = false;

        meshRenderer.enabled = true;
        headCollider.enabled = true;
        collider.enabled = true;

        imageHealth.fillAmount = life / maxLife;
        imageHealth.gameObject.SetActive(true);

        for (int i = 0; i < panel.Length; i++)
        {
            panel[i].SetActive(true);
        }
    }
    
    /// <summary>
    /// The validator is created on first use; a null lobby invalidates it rather than removing it.
    /// </summary>
    public void SetLobby(LobbyObject _lobby)
    {
        if (lobby == null)
        {
            lobby = new Validator<LobbyObject>();
        }

        if (_lobby != null)
        {
            lobby.Set(_lobby, true);
        }
        else
        {
            lobby.Invalidate();
        }
    }
    
    public void BroadcastDamages(int _attackerID, float _damages, float _health, Vector3 _dir)
    {
        // Sends only when a lobby is set and the validator yields it; otherwise the call does
        // nothing.
        if (lobby != null && lobby.TryGet(out LobbyObject _lobby))
        {
            _lobby.SendDamages(_attackerID, DamageableID, _damages, _health, _dir);
            Logs.WriteLog(
                Logs.IMPORTANCE_LEVEL.HIGH,
                "TARGET",
                "Broadcasting damages. [id={0}, damages={1}, health={2}]",
                DamageableID,
                _damages,
                _health
            );
        }
    }
}
