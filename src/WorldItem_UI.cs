/*
 * Fills a world item's label with its name, rarity text, silhouette sprite, rarity color and a row
 * of stars. The stars are lit according to the rarity.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WorldItem_UI : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI weaponNameText;

    [SerializeField] TextMeshProUGUI rarityText;
    [SerializeField] Image silhouette;


    [SerializeField] Image raretyImage;
    [SerializeField] GameObject starsParent;
    public void Setup(string _name, ItemRarity _rarity, Sprite _silhouette)
    {

        weaponNameText.text = _name;

        rarityText.text = _rarity.ToString();
        rarityText.color = Color.white;

        silhouette.sprite = _silhouette;
        // The same sprite also goes to the first AdaptiveSilhouette found in this object or its
        // children; Setup needs one to be present.
        GetComponentInChildren<AdaptiveSilhouette>().SetSprite(_silhouette);

        raretyImage.color = GetRarityColor(_rarity);
        SetupStars(_rarity);
    }

    void SetupStars(ItemRarity _rarity)
    {
        // The number of lit stars is the rarity's underlying value plus one; with a value of 2,
        // children 0–2 are fully opaque and the rest are drawn at 20% alpha.
        int activeStars = (int)_rarity + 1;
        Color _starOn = Color.white;
        Color _starOff = new Color(1, 1, 1, 0.2f);

        for (int i = 0; i < starsParent.transform.childCount; i++)
        {
            // Each child of starsParent needs an Image; children past the rarity count are dimmed,
            // not hidden.
            Image img = starsParent.transform.GetChild(i).GetComponent<Image>();
            img.color = (i < activeStars) ? _starOn : _starOff;
        }
    }

    public static Color GetRarityColor(ItemRarity _rarity)
    {
        switch (_rarity)
        {
            case ItemRarity.Common: return Color.grey;
            case ItemRarity.Rare: return Color.cyan;
            case ItemRarity.Epic: return new Color(0.6f, 0f, 1f);
            case ItemRarity.Legendary: return Color.orangeRed;
            // Any rarity not listed falls back to white.
            default: return Color.white;
        }
    }
}
