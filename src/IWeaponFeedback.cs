/*
 * Defines the attack feedback a weapon plays; impact spawning does nothing by default.
 */
using UnityEngine;

public interface IWeaponFeedback
{
    void PlayAttackFeedback();
    void SpawnImpact(RaycastHit hit, Vector3 shootDirection){} // Optionnel
}
