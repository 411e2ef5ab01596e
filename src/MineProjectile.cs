using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A placed mine. Its sensor (a MineTrigger on a child trigger collider) reports what enters or
/// stays inside; once armed, the first damageable reported sets it off. The blast damages every
/// IDamageable within explosionRadius once, plays the scene's explosion effect and removes the
/// mine.
/// </summary>
public class MineProjectile : MonoBehaviour
{
    [SerializeField] private float damage = 50f;
    [SerializeField] private float explosionRadius = 5f;
    /// <summary>
    /// Seconds after spawning before the sensor can set the mine off, so whoever drops it can step
    /// away; an object still inside once armed sets it off through the sensor's stay reports.
    /// </summary>
    [SerializeField] private float armDelay = 1f;
    /// <summary>
    /// Passed to TakeDamage as the attacker; -1 when no one owns the mine.
    /// </summary>
    [SerializeField] private int attackerID = -1;

    private float armTime;
    private bool exploded;
    private Dying_Explosion_Effect explosionEffect;

    private void Start()
    {
        armTime = Time.time + armDelay;

        // Same scene template as the enemies' death effect; the blast works without it.
        GameObject module = GameObject.Find("ExplosionModule");
        if (module != null)
        {
            explosionEffect = module.GetComponent<Dying_Explosion_Effect>();
        }
    }

    /// <summary>
    /// Called by MineTrigger. Colliders with no IDamageable on them or above them (floor, walls)
    /// are ignored.
    /// </summary>
    public void OnSensorTriggered(Collider other)
    {
        if (exploded || Time.time < armTime) return;
        if (other.GetComponentInParent<IDamageable>() == null) return;

        Explode();
    }

    private void Explode()
    {
        exploded = true;

        // A damageable with several colliders in range is hit once.
        HashSet<IDamageable> damaged = new HashSet<IDamageable>();
        foreach (Collider col in Physics.OverlapSphere(transform.position, explosionRadius))
        {
            IDamageable target = col.GetComponentInParent<IDamageable>();
            if (target == null || !damaged.Add(target)) continue;

            Vector3 direction = (col.transform.position - transform.position).normalized;
            target.TakeDamage(damage, direction, attackerID, true);
        }

        if (explosionEffect != null)
        {
            explosionEffect.Explode(transform.position);
        }
        Destroy(gameObject);
    }
}
