/*
 * Debug overlay for a ranged weapon and optional melee attack found among this object's children.
 * Each frame Update pushes the infinite-ammo cheat onto the weapon and reads two input actions,
 * one to clear stored data and one to toggle the cheat. OnGUI shows a text panel of the weapon's
 * state. OnDrawGizmos draws the spread cone, shoot origins, recent rays, impacts and melee volume.
 * Rays and impacts only exist once other code calls RegisterRay and RegisterImpact, and they stay
 * until ClearAll.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.InputSystem;

public class Ranged_Weapon_Debug : MonoBehaviour
{
    // --- Références ---
    private Ranged_Weapon_Online weapon;
    private Melee_Attack_Online meleeWeapon;
    
    private InputAction supBulletsImpact;
    private InputAction weaponAmmo;

    [Header("Visual Debug - Impacts")]
    [SerializeField] private bool showDebugImpacts = true;
    [SerializeField] private Color impactSphereColor = Color.cyan;
    [SerializeField] private Color impactNormalColor = Color.magenta;
    [SerializeField] private float impactSphereRadius = 0.15f;
    [SerializeField] private float impactNormalLength = 0.4f;
    
    /// <summary>
    /// One impact marker: the hit point and its surface normal, drawn as a sphere plus a normal
    /// ray.
    /// </summary>
    private struct DebugImpact { public Vector3 point; public Vector3 normal; public DebugImpact(Vector3 p, Vector3 n) { point = p; normal = n; } }
    /// <summary>
    /// Grows by one entry per RegisterImpact call while impacts are shown, with no cap, and is
    /// emptied only by ClearAll.
    /// </summary>
    private List<DebugImpact> debugImpacts = new List<DebugImpact>();

    [Header("Visual Debug - Spread Cone")]
    [SerializeField] private bool showSpreadCone = true;
    [SerializeField] private Color spreadConeColor = new Color(1f, 0.5f, 0f, 0.4f);

    [Header("Visual Debug - Shoot Ray")]
    [SerializeField] private bool showLastShootRay = true;
    [SerializeField] private Color shootRayColor = Color.red;
    [SerializeField] private Color shootRayHitColor = Color.green;

    /// <summary>
    /// One recorded shot; hitPoint is only read when hasHit is true.
    /// </summary>
    private struct DebugRay { 
    public Vector3 origin; 
    public Vector3 direction; 
    public bool hasHit; 
    public Vector3 hitPoint;
}

    /// <summary>
    /// Ordered oldest first, so index 0 is the entry RegisterRay drops and the one drawn most
    /// transparent.
    /// </summary>
    private List<DebugRay> debugRays = new List<DebugRay>();

        [Header("Visual Debug - Origins")]
    [SerializeField] private bool showShootOrigin = true;
    [SerializeField] private bool showCorrectedOrigin = true;
    [SerializeField] private Color rawOriginColor = Color.yellow;
    [SerializeField] private Color correctedOriginColor = Color.white;

    [Header("Visual Debug - Melee")]
    [SerializeField] private bool showMeleeGizmos = true;

    [Header("Cheats")]
    [SerializeField] private bool infiniteAmmo = true;
    /// <summary>
    /// Upper bound on debugRays, enforced in RegisterRay.
    /// </summary>
    [SerializeField] private int maxStoredRays = 10;

    [Header("ShowPanel")]
    [SerializeField] private bool showPanel = true;

    // ?? Unity ?????????????????????????????????????????????????????????????????

    void Awake()
    {
        // GetComponentInChildren also searches this object itself; if no weapon is found, Update,
        // OnGUI and OnDrawGizmos all return early.
        weapon = GetComponentInChildren<Ranged_Weapon_Online>();
        meleeWeapon = GetComponentInChildren<Melee_Attack_Online>();
        // Either action may be missing from the project's action asset, so both are null-checked
        // before use in Update.
        supBulletsImpact = InputSystem.actions.FindAction("SupBulletsInpact");
        weaponAmmo = InputSystem.actions.FindAction("WeaponMode");
    }

    /// <summary>
    /// The cheat value is written to the weapon before the toggle is read, so a toggle this frame
    /// reaches the weapon on the next Update.
    /// </summary>
    void Update()
    {
        if (weapon == null) return;

        // Synchroniser les cheats
        weapon.Debug_InfiniteAmmo = infiniteAmmo;
        
        if (supBulletsImpact != null && supBulletsImpact.WasPressedThisFrame())
        {
            ClearAll();
        }

        if(weaponAmmo != null && weaponAmmo.WasPressedThisFrame())
        {
            infiniteAmmo = !infiniteAmmo;
        }
    }

    // ?? Panel OnGUI ???????????????????????????????????????????????????????????

    void OnGUI()
    {
        if (weapon == null || !showPanel) return;

        // Style du panel
        GUIStyle style = new GUIStyle(GUI.skin.box);
        style.fontSize = 13;
        style.alignment = TextAnchor.UpperLeft;
        style.normal.textColor = Color.white;

        // Informations à afficher
        string cooldown = Mathf.Max(0, weapon.NextShootTime - Time.time).ToString("F2");
        // Bloom is shown as a share of its maximum, e.g. CurrentBloom 3 with BloomMax 6 gives 50%;
        // with bloom spread off it reads 0.
        float bloomPercent = weapon.SpreadWithBloom ? (weapon.CurrentBloom / weapon.BloomMax) * 100f : 0;

        string info =
            $"?? WEAPON DEBUG ??\n" +
            $"Ammo       : {(int)weapon.CurrentAmmo} / {weapon.MaxAmmo}\n" +
            $"Inf. Ammo  : {weapon.Debug_InfiniteAmmo}\n" +
            $"Fire Rate  : {weapon.FireRate:F2}s\n" +
            $"Cooldown   : {cooldown}s\n" +
            $"Spread     : {(weapon.UseSpread ? "ON" : "OFF")}\n" +
            $"Bloom      : {bloomPercent:F0}%  [{GetBloomBar(bloomPercent)}]\n" +
            $"Spread/Dist: {(weapon.SpreadWithDistance ? "ON" : "OFF")}\n" +
            $"Impacts    : {debugImpacts.Count}\n" +
            $"Rays stored: {debugRays.Count}";

        // Info box spans y 10 to 210; the instruction box below starts at 215, leaving a 5-pixel
        // gap.
        GUI.Box(new Rect(10, 10, 240, 200), info, style);

        // Instructions
       
        string instructions =
            $"[SupBulletsImpact] = Clear all\n" +
            $"[WeaponMode]       = Toggle Inf. Ammo";

        GUIStyle instrStyle = new GUIStyle(style);
        instrStyle.fontSize = 11;
        instrStyle.normal.textColor = new Color(0.8f, 0.8f, 0.8f);

        GUI.Box(new Rect(10, 215, 240, 45), instructions, instrStyle);
    }

    /// <summary>
    /// Builds a ten-slot bar in which a slot counts as filled when its index is below percent/10
    /// rounded, e.g. 50% fills 5 slots and 100% fills all 10.
    /// </summary>
    string GetBloomBar(float percent)
    {
        int filled = Mathf.RoundToInt(percent / 10f);
        string bar = "";
        for (int i = 0; i < 10; i++)
            bar += i < filled ? "?" : "?";
        return bar;
    }

    // ?? Gizmos scène ??????????????????????????????????????????????????????????

    void OnDrawGizmos()
    {
        // Awake does not run in edit mode, so in the editor outside play mode weapon is normally
        // null and nothing is drawn.
        if (weapon == null || weapon.ShootOrigin == null) return;

        DrawSpreadCone();
        DrawShootOrigins();
        DrawLastRays();
        DrawImpacts();

        

        if (showMeleeGizmos && meleeWeapon != null)
            DrawMeleeGizmos();
    }

    void DrawSpreadCone()
    {
        if (!showSpreadCone || !weapon.UseSpread) return;

        float totalAngle = weapon.GetCurrentTotalAngle();
        if (totalAngle <= 0f) return;

        // Radius of the cone at full range, e.g. a 5 degree angle over a range of 100 gives
        // tan(5°)·100 ≈ 8.75.
        float spreadRadius = Mathf.Tan(totalAngle * Mathf.Deg2Rad) * weapon.Range;
        Vector3 baseDir = weapon.GetBaseShootDirection();
        Quaternion rot = Quaternion.LookRotation(baseDir);
        Matrix4x4 prev = Gizmos.matrix;

        // Draws in a local frame at the shoot origin whose forward axis is the base shoot
        // direction, so the cone can be built along Vector3.forward.
        Gizmos.matrix = Matrix4x4.TRS(weapon.ShootOrigin.position, rot, Vector3.one);
        Gizmos.color = spreadConeColor;

        Vector3 origin = Vector3.zero;
        Vector3 farCenter = Vector3.forward * weapon.Range;

        Gizmos.DrawLine(origin, farCenter + new Vector3(spreadRadius, 0, 0));
        Gizmos.DrawLine(origin, farCenter + new Vector3(-spreadRadius, 0, 0));
        Gizmos.DrawLine(origin, farCenter + new Vector3(0, spreadRadius, 0));
        Gizmos.DrawLine(origin, farCenter + new Vector3(0, -spreadRadius, 0));

        DrawGizmoCircle(farCenter, spreadRadius);
        // A second ring at half range with half the radius, matching the straight cone edges.
        DrawGizmoCircle(Vector3.forward * (weapon.Range * 0.5f), spreadRadius * 0.5f);

        // Restores the matrix so the origin, ray, impact and melee gizmos drawn next use world
        // coordinates.
        Gizmos.matrix = prev;
    }

    void DrawShootOrigins()
{
    // Origine brute (avant correction)
    if (showShootOrigin)
    {
        Gizmos.color = rawOriginColor;
        Gizmos.DrawWireSphere(weapon.ShootOrigin.position, 0.04f);
        // Petite flèche indiquant la direction de l'origine
        Gizmos.DrawLine(weapon.ShootOrigin.position, weapon.ShootOrigin.position + Vector3.up * 0.15f);
    }

    // Origine corrigée (après correction bord char)
    if (showCorrectedOrigin)
    {
        // The offset line drawn below shows how far this corrected point sits from the raw
        // ShootOrigin position.
        Vector3 corrected = weapon.GetCorrectedShootOriginPublic();
        Gizmos.color = correctedOriginColor;
        Gizmos.DrawWireSphere(corrected, 0.04f);
        Gizmos.DrawLine(corrected, corrected + Vector3.up * 0.15f);

        // Ligne reliant les deux pour voir le décalage
        Gizmos.color = new Color(1f, 1f, 0f, 0.5f);
        Gizmos.DrawLine(weapon.ShootOrigin.position, corrected);
    }
}

    void DrawLastRays()
    {
        if (!showLastShootRay) return;
        for (int i = 0; i < debugRays.Count; i++)
        {
            DebugRay ray = debugRays[i];
            // Alpha rises with age order, e.g. with 4 rays the oldest is drawn at 0.25 and the
            // newest at 1.
            float alpha = (float)(i + 1) / debugRays.Count;
            if (ray.hasHit)
            {
                Gizmos.color = new Color(shootRayHitColor.r, shootRayHitColor.g, shootRayHitColor.b, alpha);
                Gizmos.DrawLine(ray.origin, ray.hitPoint);
                Gizmos.DrawWireSphere(ray.hitPoint, 0.05f);
                
            }
            else
            {
                Gizmos.color = new Color(shootRayColor.r, shootRayColor.g, shootRayColor.b, alpha);
                // A miss has no hit point, so the line runs the weapon's full range along the
                // stored direction.
                Gizmos.DrawLine(ray.origin, ray.origin + ray.direction * weapon.Range);
                
            }
        }
    }

    void DrawImpacts()
    {
        if (!showDebugImpacts) return;
        foreach (var impact in debugImpacts)
        {
            Gizmos.color = impactSphereColor;
            Gizmos.DrawWireSphere(impact.point, impactSphereRadius);
            Gizmos.color = impactNormalColor;
            Gizmos.DrawRay(impact.point, impact.normal * impactNormalLength);
        }
    }

    void DrawMeleeGizmos()
    {
        // Réplique la logique de PerformMeleeAttack pour visualiser la zone d'impact
        Transform view = Camera.main != null ? Camera.main.transform : transform;
        Vector3 start = view.position;
        // The attack volume is a sphere swept from the view position along its forward axis;
        // spheres at both ends plus four lines offset by the radius along right and up outline it.
        Vector3 end = start + view.forward * meleeWeapon.MeleeRange;

        Gizmos.color = new Color(1f, 0.2f, 0.2f, 0.5f);
        Gizmos.DrawWireSphere(start, meleeWeapon.MeleeRadius);
        Gizmos.DrawWireSphere(end, meleeWeapon.MeleeRadius);
        Gizmos.DrawLine(start + view.right * meleeWeapon.MeleeRadius, end + view.right * meleeWeapon.MeleeRadius);
        Gizmos.DrawLine(start - view.right * meleeWeapon.MeleeRadius, end - view.right * meleeWeapon.MeleeRadius);
        Gizmos.DrawLine(start + view.up * meleeWeapon.MeleeRadius, end + view.up * meleeWeapon.MeleeRadius);
        Gizmos.DrawLine(start - view.up * meleeWeapon.MeleeRadius, end - view.up * meleeWeapon.MeleeRadius);
    }

    void DrawGizmoCircle(Vector3 center, float radius)
    {
        // 24 segments give 15 degree steps; the last step reaches 360 degrees and closes the loop
        // on the starting point.
        int segments = 24;
        float step = 360f / segments;
        Vector3 lastPoint = center + new Vector3(radius, 0, 0);
        for (int i = 1; i <= segments; i++)
        {
            float angle = i * step * Mathf.Deg2Rad;
            // The circle lies in the local XY plane, which is perpendicular to the cone's forward
            // axis in DrawSpreadCone's matrix.
            Vector3 nextPoint = center + new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0);
            Gizmos.DrawLine(lastPoint, nextPoint);
            lastPoint = nextPoint;
        }
    }

    // ?? Appelés depuis Ranged_Weapon_Online ???????????????????????????????????

    public void RegisterImpact(Vector3 point, Vector3 normal)
    {
        // Impacts reported while showDebugImpacts is off are discarded, not stored for later
        // display.
        if (!showDebugImpacts) return;
        debugImpacts.Add(new DebugImpact(point, normal));
    }

    // Appelé depuis DoShootLogic avec le vrai point final après MoveToAlignedImpact
    public void RegisterRay(Vector3 origin, Vector3 direction, bool hasHit, Vector3 hitPoint = default)
    {
        if (!showLastShootRay) return;
        debugRays.Add(new DebugRay { origin = origin, direction = direction, hasHit = hasHit, hitPoint = hitPoint });
        // At most one entry is removed per call, e.g. adding an 11th ray with a cap of 10 drops
        // the oldest.
        if (debugRays.Count > maxStoredRays)
            debugRays.RemoveAt(0);
    }

    /// <summary>
    /// Called by the clear input in Update and usable from outside; the panel counts drop to zero
    /// on the next OnGUI.
    /// </summary>
    public void ClearAll()
    {
        debugImpacts.Clear();
        debugRays.Clear();
        Debug.Log("[Debug Weapon] Impacts et rayons effacés.");
    }
    
    public bool GetInfiniteAmmunition()
    {
        return infiniteAmmo;
    }
    
    /// <summary>
    /// Only changes the local field; Update copies it onto the weapon on the following frame.
    /// </summary>
    public void SetInfiniteAmmunition(bool infiniteAmmo)
    {
        this.infiniteAmmo = infiniteAmmo;
    }
}
