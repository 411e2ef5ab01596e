/*
 * States an enemy can be in, from idle and roaming through attack to death.
 */
using UnityEngine;

internal enum EnemyStates
{
    IDLE,
    ROAM,
    CHASE,
    LOOK_AROUND,
    ATTACK,
    DIE
}
