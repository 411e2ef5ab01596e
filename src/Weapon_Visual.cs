using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// First-person look of the held weapon: shows the model whose weaponID matches the config and
/// gives the weapon Animator that model's override controller.
/// </summary>
public class Weapon_Visual : MonoBehaviour
{
    [SerializeField] private List<WeaponModelAnim> weaponModelsList = new List<WeaponModelAnim>();
    [SerializeField] private Animator weaponAnimator;

    private Dictionary<string, WeaponModelAnim> weaponModelsDict = new Dictionary<string, WeaponModelAnim>();

    /// <summary>
    /// Called by WeaponController in Awake. Shows the controller's starting weapon.
    /// </summary>
    public void Init()
    {
        foreach (WeaponModelAnim model in weaponModelsList)
        {
            weaponModelsDict[model.weaponID] = model;
        }

        WeaponController controller = GetComponentInParent<WeaponController>();
        if (controller != null && controller.weaponConfig != null)
        {
            SetAndApplyWeaponConfig(controller.weaponConfig);
        }
    }

    public void SetAndApplyWeaponConfig(Weapon_Config _weaponConfig)
    {
        foreach (WeaponModelAnim model in weaponModelsList)
        {
            if (model.modelObject != null)
            {
                model.modelObject.SetActive(model.weaponID == _weaponConfig.weaponID);
            }
        }

        // A weapon without an entry or an override keeps the current controller.
        if (weaponAnimator != null && weaponModelsDict.TryGetValue(_weaponConfig.weaponID, out WeaponModelAnim current) && current.animOverride != null)
        {
            weaponAnimator.runtimeAnimatorController = current.animOverride;
        }
    }
}
