/*
 * Contract with a single TargetDetection method for enemy types to implement.
 */
using UnityEngine;

public interface IEnemy_Basis
{
    public void TargetDetection();
}
