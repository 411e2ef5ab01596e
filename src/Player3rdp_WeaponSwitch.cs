/*
 * Shows the model and animator override of the weapon the controller currently holds, and tints
 * each weapon's Tank material emissive with the team colour. Start builds an id-to-entry table
 * from the serialized list and caches one material per weapon. It then applies the current colour,
 * shows the starting weapon, and follows the controller's OnWeaponChanged event from then on.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using Unity.VisualScripting;
using UnityEngine;

public class Player3rdp_WeaponSwitch : TeamColorObserver
{
    [SerializeField] private List<WeaponModelAnim> weaponModelsList = new List<WeaponModelAnim>();
    private Dictionary<string, WeaponModelAnim> weaponModelsDict = new Dictionary<string, WeaponModelAnim>();
    private Dictionary<string, Material> tankMaterialsDict = new Dictionary<string, Material>();
    [SerializeField] private string defaultWeaponID;
    [SerializeField] private string emissivePropertyName = "_Emissive";
    [SerializeField] private WeaponController_Online controller;
    [SerializeField] private Animator plrAnimator;

    private int emissivePropertyID;

    private void Start()
    {
        emissivePropertyID = Shader.PropertyToID(emissivePropertyName);

        // Populate dictionaries and cache materials
        foreach (WeaponModelAnim config in weaponModelsList)
        {
            // A repeated weaponID overwrites the earlier entry, so the last one in the list wins.
            weaponModelsDict[config.weaponID] = config;
            CacheTankMaterial(config);
        }

        // Runs after the materials are cached; earlier, the first colour would reach none of them.
        OnColorUpdated(colorTeam);

        ChangeCurrentWeapon(controller.weaponConfig);

        controller.OnWeaponChanged += ChangeCurrentWeapon;

    }

    private Weapon_Config currentWeaponConf;

    private void CacheTankMaterial(WeaponModelAnim weaponModelAnim)
    {
        if (weaponModelAnim.modelObject == null) return;

        MeshRenderer renderer = weaponModelAnim.modelObject.GetComponent<MeshRenderer>();
        if (renderer == null) return;

        // Find the Tank material by iterating through all materials
        for (int i = 0; i < renderer.materials.Length; i++)
        {
            // Renderer.materials returns this renderer's own material instances, so tinting them
            // leaves the shared asset alone. Contains still matches after Unity appends "
            // (Instance)" to the name.
            if (renderer.materials[i].name.Contains("Tank"))
            {
                // Only the first matching material per weapon is kept.
                tankMaterialsDict[weaponModelAnim.weaponID] = renderer.materials[i];
                return;
            }
        }

        Debug.LogWarning($"[WeaponColor] No 'Tank' material found on {weaponModelAnim.modelObject.name}");
    }

    // Change the current weapon
    private void ChangeCurrentWeapon(Weapon_Config _weaponConfig)
    {
        SetAllVisuals(false);
        SetWeaponVisual(_weaponConfig.weaponID, true);

        // The dictionary indexer throws KeyNotFoundException for an id missing from the list.
        plrAnimator.runtimeAnimatorController = weaponModelsDict[_weaponConfig.weaponID].animOverride;
    }

    // Switch between visibility states
    public void SetWeaponVisual(string _id, bool _state)
    {
        if (weaponModelsDict[_id].modelObject != null)
        {
            weaponModelsDict[_id].modelObject.SetActive(_state);
        }
    }

    // Hide all weapon models
    public void SetAllVisuals(bool _state)
    {
        foreach (var config in weaponModelsDict)
        {
            if (config.Value.modelObject != null)
            {
                config.Value.modelObject.SetActive(false);
            }
        }
    }

    // Override base method instead of searching materials repeatedly
    protected override void OnColorUpdated(Color newColor)
    {
        foreach (var tankMat in tankMaterialsDict)
        {
            if (tankMat.Value != null)
            {
                // Uses the property id cached in Start instead of hashing the name on every colour
                // change.
                tankMat.Value.SetColor(emissivePropertyID, newColor);
            }
        }
    }
}
