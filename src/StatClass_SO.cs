/*
 * Asset giving a class's base health, move speed and damage, read by PlayerStats.LoadStats.
 * levelStats lists the stats that gain +5 on each level-up.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "StatClass", menuName = "Stats/StatClass")]
public class StatClass_SO : ScriptableObject
{
    [Header("Class Base Stats")]
    [SerializeField] private float health;
    [SerializeField] private float moveSpeed;
    [SerializeField] private float damage;
    [Space]
    public List<StatType> levelStats;

    // get
    public float health_value => health;
    public float moveSpeed_value => moveSpeed;
    public float damage_value => damage;

}
