using UnityEngine;

/// <summary>
/// Ranged_Weapon of a player in the online game. The local player fires through Ranged_Weapon and
/// WeaponController_Online sends the shot; the server resolves it with ServerPerformShoot, and the
/// other clients replay it with RemoteClientShoot.
/// </summary>
public class Ranged_Weapon_Online : Ranged_Weapon
{
    public float NextShootTime { get => nextShootTime; }

    public float CurrentAmmo { get => currentAmmo; }

    public int MaxAmmo { get => maxAmmo; }

    public float FireRate { get => fireRate; }

    public float CurrentBloom { get => currentBloom; }

    public float BloomMax { get => bloomMax; }

    public bool SpreadWithBloom { get => spreadWithBloom; }

    public bool SpreadWithDistance { get => spreadWithDistance; }

    public Vector3 GetCorrectedShootOriginPublic()
    {
        return GetCorrectedShootOrigin();
    }

    /// <summary>
    /// Casts the shot from _pos along _dir (spread already applied by the shooter) and deals the
    /// weapon's damage times the shooter's DAMAGE stat to the IDamageable hit, which broadcasts it.
    /// A miss reports the point at full range, and -1 for the hit ID and the damage.
    /// </summary>
    public void ServerPerformShoot(Vector3 _pos, Vector3 _dir, out Vector3 _hitPos, out int _hitEntityID, out float _damages)
    {
        _hitPos = _pos + _dir * Range;
        _hitEntityID = -1;
        _damages = -1f;

        if (!Physics.Raycast(new Ray(_pos, _dir), out RaycastHit _hit, Range, hitMask, QueryTriggerInteraction.Ignore))
            return;

        _hitPos = _hit.point;

        // A Hitbox is itself an IDamageable, so it is found first and passes the hit to its owner.
        IDamageable _target = _hit.collider.GetComponentInParent<IDamageable>();
        if (_target == null)
            return;

        // Read at each shot: the server gives the player its entity ID and stats after Init.
        Player_Health _shooter = GetComponentInParent<Player_Health>();
        _damages = damage * _shooter.GetComponentInChildren<PlayerStats>().GetValue(StatType.DAMAGE);
        _hitEntityID = _target.DamageableID;

        _target.TakeDamage(_damages, _pos - _hit.point, _shooter.DamageableID, true);
    }

    /// <summary>
    /// Shows the shot of another player: a trail in that player's colour, no hit and no damage.
    /// </summary>
    public void RemoteClientShoot(Vector3 _startPos, Vector3 _dir, Color _colour)
    {
        colorTeam = _colour;
        SpawnTrail(_startPos, _dir);
    }
}
