using UnityEngine;

/// <summary>
/// Weapons must implement Shoot, CanShoot and ApplyDamage.
/// </summary>
public interface IWeapon
{
    void Shoot();
    bool CanShoot();
    bool ApplyDamage(RaycastHit _hit,bool _doDamages,out int _hitID, out float _damages);
    void HandleAmmoRecharge(){
    } // optional, some weapons may not need ammo, so default implementation does nothing
}
