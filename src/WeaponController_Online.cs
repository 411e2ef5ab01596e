using System;
using Online.Client;
using UnityEngine;

/// <summary>
/// WeaponController of the local player in the online game. Each shot fired by its weapon is sent
/// to the server during a game; anywhere else (range, tutorial) the weapon resolves it at once.
/// </summary>
public class WeaponController_Online : WeaponController
{
    public Action<Weapon_Config> OnWeaponChanged;

    private Ranged_Weapon_Online onlineWeapon;

    private void Start()
    {
        onlineWeapon = GetComponentInChildren<Ranged_Weapon_Online>();
        OnShootRequest += SendShoot;
    }

    private void SendShoot(Vector3 _origin, Vector3 _direction)
    {
        NetworkClient client = NetworkClient.GetInstance();

        if (client != null && client.GetState() == NetworkClient.ClientState.IN_GAME)
        {
            // The server casts the same ray and broadcasts the shot and its damage.
            client.SendShoot(_origin, _direction, -1);
        }
        else
        {
            onlineWeapon.ServerPerformShoot(_origin, _direction, out _, out _, out _);
        }
    }

    /// <summary>
    /// The selected config becomes weaponConfig, and listeners (HUD, third-person model) are told.
    /// </summary>
    public override void ChangeWeaponConfig(ScriptableObject scriptable)
    {
        base.ChangeWeaponConfig(scriptable);

        if (scriptable is Weapon_Config _weaponConfig)
        {
            weaponConfig = _weaponConfig;
            OnWeaponChanged?.Invoke(weaponConfig);
        }
    }
}
