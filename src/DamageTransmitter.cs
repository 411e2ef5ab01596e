/*
 * Forwards damage to an IDamageable component on a linked object, which Start resolves once, and
 * reports that target's DamageableID, or -1 when Start found no target.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class DamageTransmitter : MonoBehaviour
{
    [Header("Transmitter")]
    [SerializeField] private GameObject damageableObject;
    private IDamageable damageable;

    private void Start()
    {
        if (damageableObject != null && damageableObject.TryGetComponent<IDamageable>(out var tmp)) {
            damageable = tmp;
        }
        else {
            Debug.LogError("[DamageTransmitter] no IDamageable object linked. Transmitter won't work.");
        }
    }

    public void TakeDamage(float _amount, Vector3 _damageDir, int _attackerID, bool _broadcast)
    {
        // The last two flags are always passed as false. Broadcasting is left to the caller.
        damageable.TakeDamage(_amount, _damageDir, _attackerID, _broadcast, false, false);
    }

    public int GetDamageableID()
    {
        if (damageable != null) {
            return damageable.DamageableID;
        }
        return -1;
    }
}
