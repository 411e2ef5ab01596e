/*
 * Spawns one button per configured Weapon_Config under a container, and each click asks the
 * WeaponController_Online to apply that config. Start finds the controller if it is not assigned,
 * subscribes to OnWeaponChanged, builds the buttons and highlights the current config. Every
 * change event then recolours the buttons so only the active one stands out, and OnDestroy removes
 * the subscription. The entries list ties each config to the parts of its spawned prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

/// <summary>
/// Affiche la liste des armes disponibles sous forme de boutons.
/// Cliquer sur un bouton appelle ChangeWeaponConfig() sur WeaponController_Online.
/// </summary>
public class WeaponSelector_UI : MonoBehaviour
{
    [Header("Armes disponibles — drag & drop tes Weapon_Config ici")]
    [SerializeField] private List<Weapon_Config> weaponConfigs = new List<Weapon_Config>();

    [Header("Références")]
    [SerializeField] private WeaponController_Online weaponController;

    [Header("UI")]
    [SerializeField] private Transform buttonContainer;
    [SerializeField] private GameObject slotButtonPrefab;

    [Header("Couleurs highlight")]
    [SerializeField] private Color selectedBorderColor = new Color(1f, 0.85f, 0f, 1f);
    [SerializeField] private Color normalBorderColor = new Color(1f, 1f, 1f, 0.15f);
    [SerializeField] private Color selectedBgColor = new Color(1f, 0.85f, 0f, 0.18f);
    [SerializeField] private Color normalBgColor = new Color(0f, 0f, 0f, 0.45f);

    /// <summary>
    /// Filled by BuildButtons in weaponConfigs order, with null configs skipped.
    /// </summary>
    private readonly List<SlotButtonEntry> entries = new List<SlotButtonEntry>();

    private void Start()
    {
        // Falls back to the first such controller found in the scene.
        if (weaponController == null)
            weaponController = FindFirstObjectByType<WeaponController_Online>();

        if (weaponController == null)
        {
            Debug.LogError("[WeaponSelector_UI] WeaponController_Online introuvable !");
            // Returns before subscribing or building, so no buttons appear.
            return;
        }

        weaponController.OnWeaponChanged += RefreshHighlight;

        BuildButtons();

        // Highlights the config already set on the controller at startup.
        if (weaponController.weaponConfig != null)
            RefreshHighlight(weaponController.weaponConfig);
    }

    private void OnDestroy()
    {
        if (weaponController != null)
            weaponController.OnWeaponChanged -= RefreshHighlight;
    }

    // ─────────────────────────────────────────
    // CONSTRUCTION
    // ─────────────────────────────────────────

    private void BuildButtons()
    {
        // Destroys buttons spawned earlier so repeated builds do not duplicate them.
        for (int i = 0; i < entries.Count; i++)
            if (entries[i].Button != null)
                Destroy(entries[i].Button.gameObject);
        entries.Clear();

        foreach (Weapon_Config config in weaponConfigs)
        {
            if (config == null) continue;
            entries.Add(CreateButton(config));
        }
    }

    private SlotButtonEntry CreateButton(Weapon_Config config)
    {
        // The prefab root needs a Button and an Image; the children named Border, Icon and Label
        // are optional and left null when missing.
        GameObject go = Instantiate(slotButtonPrefab, buttonContainer);

        SlotButtonEntry entry = new SlotButtonEntry
        {
            Config = config,
            Button = go.GetComponent<Button>(),
            Background = go.GetComponent<Image>(),
            Border = go.transform.Find("Border")?.GetComponent<Image>(),
            Icon = go.transform.Find("Icon")?.GetComponent<Image>(),
            Label = go.transform.Find("Label")?.GetComponent<TMP_Text>()
        };

        if (entry.Icon != null)
        {
            entry.Icon.sprite = config.weaponIcon;
            entry.Icon.preserveAspect = true;
            entry.Icon.color = Color.white;
        }

        // Shows weaponID, or the asset name when weaponID is null or empty.
        if (entry.Label != null)
            entry.Label.text = string.IsNullOrEmpty(config.weaponID) ? config.name : config.weaponID;

        // ColorBlock is a struct, so it is copied, edited and assigned back for the change to take
        // effect.
        var btnColors = entry.Button.colors;
        btnColors.normalColor = Color.white;
        btnColors.highlightedColor = new Color(1f, 1f, 1f, 0.85f);
        btnColors.pressedColor = new Color(0.8f, 0.8f, 0.8f, 1f);
        btnColors.selectedColor = Color.white;
        entry.Button.colors = btnColors;

        // The lambda captures this call's config, so each button applies its own weapon.
        entry.Button.onClick.AddListener(() => weaponController.ChangeWeaponConfig(config));

        return entry;
    }

    // ─────────────────────────────────────────
    // HIGHLIGHT
    // ─────────────────────────────────────────

    private void RefreshHighlight(Weapon_Config activeConfig)
    {
        foreach (SlotButtonEntry entry in entries)
        {
            // Compares by reference; a config missing from the list leaves every button in its
            // normal colours.
            bool isActive = entry.Config == activeConfig;

            if (entry.Background != null)
                entry.Background.color = isActive ? selectedBgColor : normalBgColor;

            if (entry.Border != null)
                entry.Border.color = isActive ? selectedBorderColor : normalBorderColor;

            if (entry.Icon != null)
                entry.Icon.color = isActive ? Color.white : new Color(0.6f, 0.6f, 0.6f, 1f);

            if (entry.Label != null)
                entry.Label.color = isActive ? selectedBorderColor : Color.white;
        }
    }

    // ─────────────────────────────────────────
    // DATA
    // ─────────────────────────────────────────

    private class SlotButtonEntry
    {
        public Weapon_Config Config;
        public Button Button;
        public Image Background;
        public Image Border;
        public Image Icon;
        public TMP_Text Label;
    }
}
