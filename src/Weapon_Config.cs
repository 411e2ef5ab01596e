using UnityEngine;

/// <summary>
/// Settings of one weapon. Ranged_Weapon copies the shooting values in ApplyConfig; the HUDs and
/// the loot read the identity fields. Bombs and heals are weapons too, told apart by weaponType.
/// </summary>
[CreateAssetMenu(fileName = "WeaponConfig", menuName = "Weapons/Weapon Config")]
public class Weapon_Config : ScriptableObject
{
    [Header("Identity")]
    public string weaponID = "";
    public WeaponType weaponType;
    public ThrowableType throwableType;
    public Sprite weaponIcon;
    public Sprite bigHealSprite;

    [Header("Weapon settings")]
    public float fireRate = 0.25f;
    public float range = 100f;
    public float damage = 10f;
    public LayerMask hitMask = Physics.DefaultRaycastLayers;

    /// <summary>
    /// Only shown by WeaponDebugRuntime; WeaponController's burst does not wait on it.
    /// </summary>
    public float burstCooldown;

    [Header("Spread")]
    public bool useSpread = true;
    public float spreadAngle = 1.5f;

    /// <summary>
    /// Share of the spread kept while aiming: 0 removes it, 1 keeps all of it.
    /// </summary>
    [Range(0f, 1f)]
    public float spreadMultADS = 0.5f;

    [Header("Dynamic Spread - Distance")]
    public bool spreadWithDistance = true;
    public float distanceStart = 10f;
    public float distanceEnd = 80f;
    public float maxExtraSpreadByDistance = 3f;
    public AnimationCurve distanceSpreadCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Dynamic Spread - Consecutive shots (Bloom)")]
    public bool spreadWithBloom = true;
    public float bloomPerShot = 0.2f;
    public float bloomMax = 2.5f;
    public float bloomRecovery = 8f;
    public float chainResetDelay = 0.25f;

    [Header("Ammunition")]
    public int maxAmmo = 30;
    public float reloadRate = 10f;
    public float reloadDelay = 1.5f;
}
