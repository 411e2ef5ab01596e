using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class WeaponHUD_Manager : MonoBehaviour
{
    [Header("Éléments UI")]
    [SerializeField] private Image raretyEffect;
    [SerializeField] private Image activeWeaponImage;
    
    // Liste des images d'inventaire (à assigner dans l'inspecteur)
    [SerializeField] private List<Image> inventoryImages;

    /// <summary>
    /// Met à jour l'UI en fonction de l'arme active et de l'inventaire
    /// </summary>
    public void UpdateDisplay(Weapon_Config activeWeapon, List<Weapon_Config> inventoryWeapons, Color raretyColor)
    {
        // Without this image the method stops early, so rarity colour and inventory are not
        // updated either.
        if (activeWeaponImage == null)
        {
            Debug.LogError("<color=red>[WeaponHUD]</color> Image active non assignée !");
            return;
        }

        // 1. Mise à jour de l'arme principale
        if (activeWeapon != null)
        {
            // A null activeWeapon leaves the previous sprite and visibility as they were.
            activeWeaponImage.sprite = activeWeapon.weaponIcon;
            // On s'assure que l'image est visible si le sprite n'est pas null
            activeWeaponImage.enabled = activeWeaponImage.sprite != null;
        }

        //2. Mise à jour de la couleur rarity
        if (raretyEffect != null)
        {
            raretyEffect.color = raretyColor;
        }
        
        // 3. Reset et mise à jour de l'inventaire
        // On désactive toutes les icônes d'inventaire par défaut
        foreach (var img in inventoryImages)
        {
            // Clearing every slot first stops icons from a larger earlier inventory staying on
            // screen.
            if (img != null) img.gameObject.SetActive(false);
        }

        // Mise à jour avec les données reçues
        // Cela crée un HUD dynamique. Le joueur voit immédiatement quelles sont ses armes actives.
        // Cela évite d'afficher des cases d'inventaire vides                                        
        if (inventoryWeapons != null)
        {
            // Weapons and slots are paired by index. Weapons past the last slot are not shown.
            for (int i = 0; i < inventoryWeapons.Count && i < inventoryImages.Count; i++)
            {
                // A null weapon leaves its slot hidden, so gaps can appear among the shown icons.
                if (inventoryWeapons[i] != null && inventoryImages[i] != null)
                {
                    inventoryImages[i].sprite = inventoryWeapons[i].weaponIcon;
                    inventoryImages[i].gameObject.SetActive(true);
                }
            }
        }
    }
}
