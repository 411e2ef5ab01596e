/*
 * Reads player input every frame and turns it into shots on an IWeapon according to the current
 * fire mode, and also cycles the fire mode and scrolls the hotbar to swap weapon configs. Awake
 * finds the logic and visual child components, gives the logic one the inspector config, resolves
 * the IWeapon from the serialized behaviour, and looks up the input actions by name. Update runs
 * the fire mode change and the weapon change before the fire handler, so a mode switch applies in
 * the same frame. A weapon swap pushes the new Weapon_Config to both the visual and the logic
 * component.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

public class WeaponController : MonoBehaviour
{
    /// <summary>
    /// Must implement IWeapon, because Awake casts it and every shot goes through that cast.
    /// </summary>
    [SerializeField] private MonoBehaviour weaponBehaviour;
    /// <summary>
    /// Gate checked first in Update: when false, no input is read at all, including fire mode and
    /// weapon changes.
    /// </summary>
    [SerializeField] private bool shootWeapon;
    [SerializeField] private GameObject anchoirPoint;
    
    
    [SerializeField] private HotbarComponent hotbarComponent; 
    
    public enum FireMode
    {
        SemiAuto,
        Burst,
        Automatic
    }

    public FireMode fireMode = FireMode.SemiAuto;

    [Header("Weapon Config")]
    public Weapon_Config weaponConfig;

    [Header("Burst")]
    public int burstCount = 3;
    public float burstInterval = 0.08f;
    
    [SerializeField] private ScriptableObject testConfig;

    public System.Action<Vector3, Vector3> OnShootRequest; // (origin, direction)
    public System.Action<float, int> onAmmoChanged;
    
    /// <summary>
    /// True while BurstRoutine runs, so a new burst cannot start until the current one has
    /// finished.
    /// </summary>
    protected bool isBursting;
    private Color colorTeam;
    private IWeapon weapon;
    InputAction attackAction;
    InputAction changeFireModeAction;
    InputAction changeWeapon;
    
    

    private Ranged_Weapon logicWeapon;
    private Weapon_Visual visualWeapon;

    private void Awake()
    {
        visualWeapon = gameObject.GetComponentInChildren<Weapon_Visual>();
        logicWeapon = gameObject.GetComponentInChildren<Ranged_Weapon>();
        
        

        // The logic component gets the inspector config before its Init is called below.
        logicWeapon.SetWeaponConfig(weaponConfig);

        weapon = weaponBehaviour as IWeapon;

        if (weapon == null)
        {
            Debug.LogError("WeaponBehaviour n’implémente pas IWeapon");
        }

        // Snaps this object onto its parent's origin.
        transform.localPosition = Vector3.zero;

        // Actions are looked up by name in the project-wide InputSystem.actions asset.
        attackAction = InputSystem.actions.FindAction("Attack");

        changeFireModeAction = InputSystem.actions.FindAction("ChangeFireMode");

        changeWeapon = InputSystem.actions.FindAction("ChangeWeapon");
        
        visualWeapon.Init();
        logicWeapon.Init();
        
        // With no manager present, colorTeam keeps the default Color, which is all zeros.
        if (TeamColorManager.instance != null)
        {
            colorTeam = TeamColorManager.instance.playerColor;
        }
    }

    private void Update()
    {
        if (!shootWeapon) return;

        ChangeFireMode();
        ChangeWeapon();

        switch (fireMode)
        {
            case FireMode.SemiAuto:
                HandleSemiAuto();
                break;

            case FireMode.Automatic:
                HandleAutomatic();
                break;

            case FireMode.Burst:
                HandleBurst();
                break;
        }
    }

    // -------- SEMI AUTO ----------
    void HandleSemiAuto()
    {
        // WasPressedThisFrame is true only on the press frame, so each press gives at most one
        // shot.
        if (attackAction.WasPressedThisFrame())
        {
            if (weapon.CanShoot())
            {
                weapon.Shoot();
            }
        }
    }

    // -------- AUTOMATIC ----------
    void HandleAutomatic()
    {
        // Tant que le bouton est maintenu
        if (attackAction.IsPressed())
        {
            // IsPressed is true on every frame the button is held, so here the fire rate is
            // bounded only by CanShoot.
            if (weapon.CanShoot())
            {
                weapon.Shoot();
            }
        }
    }

    // -------- BURST ----------
    void HandleBurst()
    {
        if (attackAction.WasPressedThisFrame())
        {
            if (!isBursting)
            {
                StartCoroutine(BurstRoutine());
            }
        }
    }

    /// <summary>
    /// Makes burstCount attempts spaced by burstInterval, and a failed CanShoot still uses an
    /// attempt and waits. With 3 and 0.08, attempts happen at 0, 0.08 and 0.16 seconds, and
    /// isBursting clears at 0.24 seconds.
    /// </summary>
    System.Collections.IEnumerator BurstRoutine()
    {
        isBursting = true;

        for (int i = 0; i < burstCount; i++)
        {
            if (weapon.CanShoot())
            {
                weapon.Shoot();
            }

            yield return new WaitForSeconds(burstInterval);
        }

        isBursting = false;
    }
    

    private void ChangeFireMode()
    {
        if (changeFireModeAction.WasPressedThisFrame())
        {
            // Cycles SemiAuto, Burst, Automatic, then back to SemiAuto by wrapping once past the
            // last enum value.
            fireMode = (FireMode)((int)fireMode + 1);

            if (fireMode > FireMode.Automatic)
                fireMode = FireMode.SemiAuto;
        }
    }
    
    private void ChangeWeapon()
    {
        // Only the vertical scroll sign matters; its size is ignored.
        float scrollValue = changeWeapon.ReadValue<Vector2>().y;

        // Scroll vers l'avant → arme suivante
        if (scrollValue > 0f)
        {
            // The config is swapped only when the hotbar reports that the selection moved, using
            // the newly selected item's Data.Script.
            if (hotbarComponent.Hotbar.IncrementSelectedSlot(1))
            {
                Debug.Log("Next Weapon");
                // Ici tu changes l'arme en jeu
                ChangeWeaponConfig(hotbarComponent.Hotbar.GetSelectedItem().Data.Script);
            }
        }

        // Scroll vers l'arrière → arme précédente
        if (scrollValue < 0f)
        {
            if (hotbarComponent.Hotbar.IncrementSelectedSlot(-1))
            {
                Debug.Log("Previous Weapon");
                // Ici tu changes l'arme en jeu
                ChangeWeaponConfig(hotbarComponent.Hotbar.GetSelectedItem().Data.Script);
            }
        }
    }
    
    public virtual void ChangeWeaponConfig(ScriptableObject scriptable)
    {
        Debug.LogError(" Je rentre dans la fonction ChangeWeaponConfig ");
        
        // Any object that is not a Weapon_Config is ignored after the first log.
        if (scriptable is Weapon_Config)
        {
            Debug.LogError(" Chargement de la nouvelle armes ");
            visualWeapon.SetAndApplyWeaponConfig(scriptable as Weapon_Config); 
            logicWeapon.SetAndApplyWeaponConfig(scriptable as Weapon_Config);
        }
    }
}
