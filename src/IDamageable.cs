/*
 * Contract for anything that takes damage: it carries an ID and a lobby, reports current and
 * maximum health, can broadcast damage dealt, and raises an event when destroyed.
 */
using UnityEngine;
using System;
using Online.Shared.Game;
using Online.Shared.Utils;
using Online.Client;

public interface IDamageable
{
    public int DamageableID { get; set; }
    public Validator<LobbyObject> lobby { get; set; }

    public void TakeDamage(float _amount, Vector3 _dir, int _attackerID, bool _broadcast, bool isPlayer = false, bool _isInHead = false);

    public float GetHealth();
    public float GetMaximumHealth();

    public void SetLobby(LobbyObject _lobby);

    public void BroadcastDamages (int _attacker, float _damages, float _health, Vector3 _dir);

    public event Action<IDamageable> OnDestroyDamageable;
}
