/*
 * Asset holding one modifier's target stat, kind and amount, which PlayerStats.AddModifier turns
 * into a StatModifier.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ModifierClass", menuName = "Stats/ModifierClass")]
public class ModifierClass_SO : ScriptableObject
{
    public StatType type;
    public ModifierType multiplication;
    public float value;
}
