/*
 * Shows the HUD icon for the selected explosive, but only while that type is in stock. Start draws
 * once and then subscribes to ExplosiveInventory's stock and selection events. OnDestroy
 * unsubscribes, and each event redraws every icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExplosiveHud_Manager : MonoBehaviour
{
    [SerializeField] private Image[] explosiveSprites;

    private void Start()
    {
        RefreshHUD();

        if (ExplosiveInventory.Instance != null)
        {
            ExplosiveInventory.Instance.OnStockChanged += OnStockChanged;
            ExplosiveInventory.Instance.OnSelectionChanged += OnSelectionChanged;
        }
    }

    private void OnDestroy()
    {
        if (ExplosiveInventory.Instance != null)
        {
            ExplosiveInventory.Instance.OnStockChanged -= OnStockChanged;
            ExplosiveInventory.Instance.OnSelectionChanged -= OnSelectionChanged;
        }
    }

    private void OnStockChanged(ThrowableType type, int newQuantity) => RefreshHUD();
    private void OnSelectionChanged(ThrowableType selected) => RefreshHUD();

    private void RefreshHUD()
    {
        if (ExplosiveInventory.Instance == null) return;

        ThrowableType selected = ExplosiveInventory.Instance.SelectedType;

        foreach (var sprite in explosiveSprites)
        {
            // Icons are matched to types by GameObject name. A name containing "Grenade" follows
            // Bomb and one containing "Landmine" follows Mine. Any other image is left as it is.
            bool isGrenade = sprite.gameObject.name.Contains("Grenade");
            bool isLandmine = sprite.gameObject.name.Contains("Landmine");

            // For example, if Bomb is selected with 0 in stock, the grenade icon is hidden as
            // well.
            if (isGrenade)
                sprite.gameObject.SetActive(
                    selected == ThrowableType.Bomb &&
                    ExplosiveInventory.Instance.GetQuantity(ThrowableType.Bomb) > 0
                );

            if (isLandmine)
                sprite.gameObject.SetActive(
                    selected == ThrowableType.Mine &&
                    ExplosiveInventory.Instance.GetQuantity(ThrowableType.Mine) > 0
                );
        }
    }
}
