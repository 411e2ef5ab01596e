using UnityEngine;

/// <summary>
/// Reach of the player's melee attack: a sphere of radius MeleeRadius swept MeleeRange metres
/// along the view, as Ranged_Weapon_Debug draws it.
/// </summary>
public class Melee_Attack_Online : MonoBehaviour
{
    [Header("Melee settings")]
    [SerializeField] private float meleeRange = 2f;
    [SerializeField] private float meleeRadius = 0.5f;

    public float MeleeRange { get => meleeRange; }

    public float MeleeRadius { get => meleeRadius; }
}
