using System;
using Online.Shared.Game;
using Online.Shared.Utils;
using UnityEngine;

/// <summary>
/// Put on a collider that belongs to a damageable (an enemy's body parts, a range target). Its
/// owner sets healthScript, and everything a weapon does to this collider's IDamageable reaches
/// the owner.
/// </summary>
public class Hitbox : MonoBehaviour, IDamageable
{
    public IDamageable healthScript;

    public event Action<IDamageable> OnDestroyDamageable
    {
        add { healthScript.OnDestroyDamageable += value; }
        remove { healthScript.OnDestroyDamageable -= value; }
    }

    public int DamageableID { get => healthScript.DamageableID; set => healthScript.DamageableID = value; }
    public Validator<LobbyObject> lobby { get => healthScript.lobby; set => healthScript.lobby = value; }

    public void TakeDamage(float _amount, Vector3 _dir, int _attackerID, bool _broadcast, bool isPlayer = false, bool _isInHead = false)
    {
        healthScript.TakeDamage(_amount, _dir, _attackerID, _broadcast, isPlayer, _isInHead);
    }

    public float GetHealth()
    {
        return healthScript.GetHealth();
    }

    public float GetMaximumHealth()
    {
        return healthScript.GetMaximumHealth();
    }

    public void SetLobby(LobbyObject _lobby)
    {
        healthScript.SetLobby(_lobby);
    }

    public void BroadcastDamages(int _attacker, float _damages, float _health, Vector3 _dir)
    {
        healthScript.BroadcastDamages(_attacker, _damages, _health, _dir);
    }
}
