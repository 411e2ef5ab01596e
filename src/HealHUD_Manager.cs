/*
 * Shows the heal item HUD: the images whose rarity is the selected one, only while that rarity is
 * in stock, plus its quantity. It redraws once in Start and then whenever HealInventory reports a
 * stock or selection change, and unsubscribes in OnDestroy. With no HealInventory instance, every
 * image and the text are hidden.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HealHUD_Manager : MonoBehaviour
{
    [System.Serializable]
    public struct HealSpriteEntry
    {
        public Image         image;
        public ItemRarity    rarity;
    }

    [SerializeField] private HealSpriteEntry[] healSprites;
    [SerializeField] private TextMeshProUGUI    quantityText;

    private Action<ItemRarity, int> stockChangedHandler;
    private Action<ItemRarity>      selectionChangedHandler;

    private void Start()
    {
        RefreshHUD();

        // If the inventory appears only after Start, this HUD never subscribes and stays as first
        // drawn.
        if (HealInventory.Instance != null)
        {
            // The lambdas are kept in fields so OnDestroy removes these same delegates; a fresh
            // lambda there would not match and would stay subscribed.
            stockChangedHandler     = (_, __) => RefreshHUD();
            selectionChangedHandler = _      => RefreshHUD();
            HealInventory.Instance.OnStockChanged     += stockChangedHandler;
            HealInventory.Instance.OnSelectionChanged += selectionChangedHandler;
        }
    }

    private void OnDestroy()
    {
        if (HealInventory.Instance != null)
        {
            HealInventory.Instance.OnStockChanged     -= stockChangedHandler;
            HealInventory.Instance.OnSelectionChanged -= selectionChangedHandler;
        }
    }

    private void RefreshHUD()
    {
        if (HealInventory.Instance == null)
        {
            foreach (var entry in healSprites) entry.image.gameObject.SetActive(false);
            quantityText.gameObject.SetActive(false);
            return;
        }

        ItemRarity selected = HealInventory.Instance.SelectedRarity;
        int        qty      = HealInventory.Instance.GetStock(selected);
        bool       hasItem  = qty > 0;

        foreach (var entry in healSprites)
        {
            // When several entries share the selected rarity, all of them show; a selected rarity
            // with zero stock hides every image and the text.
            bool show = HealInventory.Instance.GetStock(entry.rarity) > 0
                        && entry.rarity == selected;
            entry.image.gameObject.SetActive(show);
        }

        quantityText.gameObject.SetActive(hasItem);
        if (hasItem)
            quantityText.text = qty.ToString();
    }
}
