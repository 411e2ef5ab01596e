/*
 * Contract for anything that can attack an IDamageable target.
 */
using UnityEngine;

public interface IAttacker
{
    void Attack(IDamageable _target);
}
