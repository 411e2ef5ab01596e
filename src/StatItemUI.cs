/*
 * Fills one item card from a StatItem_SO: name, description, both icons, rarity text and color,
 * and one text row per stat modifier with an optional icon. Modifier values are multiplied by the
 * factor passed to Setup, and the amount counter is reset to 1.
 */
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

public class StatItemUI : MonoBehaviour
{
    [SerializeField]
    private GameObject statItemText;

    [SerializeField]
    private GameObject statsLayout;

    [SerializeField]
    private TextMeshProUGUI itemName;

    [SerializeField]
    private TextMeshProUGUI itemRarity;

    [SerializeField]
    private TextMeshProUGUI statItemDescription;

    /// <summary>
    /// Public so other code can update the stack count; Setup resets it to x1.
    /// </summary>
    public TextMeshProUGUI itemAmountText;

    [SerializeField]
    private Image statItemIcon;

    [SerializeField]
    private Image statItemPanelIcon;

    [SerializeField]
    private Image rarityPanel;

    public List<StatTextIcon> statIcons = new List<StatTextIcon>();

    public int itemAmount = 1;

    /// <summary>
    /// Each call adds rows under statsLayout without clearing the ones already there.
    /// </summary>
    public void Setup(StatItem_SO statItem_SO, float _factor)
    {
        itemName.text = statItem_SO.displayName;
        statItemDescription.text = statItem_SO.description;
        statItemIcon.sprite = statItem_SO.icon;
        statItemPanelIcon.sprite = statItem_SO.icon;

        // Fill the stat list
        foreach (StatModifier statModifier in statItem_SO.modifiers)
        {
            GameObject inst = Instantiate(statItemText, statsLayout.transform);
            TextMeshProUGUI textMesh = inst.GetComponent<TextMeshProUGUI>();

            // Flat modifiers get no suffix; every other modifier type is shown as a percent.
            string suffix = statModifier.type == ModifierType.FLAT
                ? ""
                : "%";

            // Turns an enum name into a label, e.g. a name like MOVE_SPEED becomes "move speed"
            // and then "Move speed".
            string formattedName = statModifier.statType.ToString();
            formattedName = formattedName.Replace("_", " ");
            formattedName = formattedName.ToLower();
            formattedName = formattedName.FirstCharacterToUpper();

            // The <pos=60%> TextMeshPro tag aligns the value column; e.g. value 5 with factor 1.5
            // and a percent type shows "+7.5%".
            textMesh.text = formattedName + "<pos=60%>+" + (statModifier.value * _factor) + suffix;

            // The icon prefab is looked up by stat type in statIcons; with no match, the row gets
            // no icon.
            GameObject icon = GetStatTextIcon(statModifier.statType);

            if (icon != null)
            {
                Instantiate(icon, inst.transform);
            }
        }

        // Display its rarity
        itemRarity.text = statItem_SO.rarity.ToString();
        rarityPanel.color = StatContainer.Instance.GetRarityColor(statItem_SO.rarity);

        // Display its amount
        itemAmount = 1;
        itemAmountText.text = "x" + itemAmount.ToString();
    }



    /// <summary>
    /// Linear search that returns the icon of the first matching entry, or null.
    /// </summary>
    private GameObject GetStatTextIcon(StatType _statType)
    {
        foreach (StatTextIcon statTextIcon in statIcons)
        {
            if (statTextIcon.statType == _statType)
            {
                return statTextIcon.icon;
            }
        }

        return null;
    }
}
