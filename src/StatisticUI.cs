/*
 * Keeps a stat list and a health readout for the player. Start subscribes to StatContainer's
 * update event and to Player_Health's delegate, then draws all current stats once. The panel is
 * shown while the StatPanel action is held and hidden on release. While it is shown the cursor is
 * unlocked and the Look and Attack actions are disabled.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static Player_Health;

public class StatisticUI : MonoBehaviour
{
    [SerializeField]
    private GameObject statUITemplate;

    private StatContainer statContainer;

    /// <summary>
    /// Holds only Look and Attack, so movement stays active while the panel is open.
    /// </summary>
    private List<InputAction> playerActions = new List<InputAction>();

    private List<GameObject> statItemsUI = new List<GameObject>();

    [SerializeField]
    private Transform statParent;

    public List<StatTextIcon> statIcons = new List<StatTextIcon>();

    [SerializeField]
    private GameObject slidingText;

    [SerializeField]
    private TextMeshProUGUI healthText;

    [SerializeField]
    private Transform canvas;

    [SerializeField]
    private GameObject statPanel;
    [SerializeField]
    private Player_Health playerHealth;
    private float currentHealth;
    private float maxHealth;

    [SerializeField]
    private StatInventory statInventory;

    private InputAction panelAction;

    private void Start()
    {
        // Without a StatContainer at Start no stats are ever drawn, since this is the only place
        // the update event is subscribed.
        if (StatContainer.Instance != null)
        {
            statContainer = StatContainer.Instance;
            statContainer.OnStatUpdated += RefreshStatUI;

            // A null single stat plus the full dictionary takes the redraw-all branch of
            // RefreshStatUI.
            RefreshStatUI(StatType.NO_TYPE, null, statContainer.stats);
        }

        panelAction = InputSystem.actions.FindAction("StatPanel");

        playerActions.Add(InputSystem.actions.FindAction("Look"));
        playerActions.Add(InputSystem.actions.FindAction("Attack"));

        statPanel.SetActive(false);

        // Both the subscription and the first read need playerHealth assigned.
        playerHealth.healthDelegate += UpdateHealth;
        currentHealth = playerHealth.GetHealth();
        maxHealth = playerHealth.GetMaximumHealth();
        healthText.text = currentHealth + "/" + maxHealth;
    }

    /// <summary>
    /// Ignores its arguments and re-reads both values, so any health change, e.g. 75 of 100, shows
    /// as "75/100".
    /// </summary>
    private void UpdateHealth(float amount, Vector3 dir, Color color){
        currentHealth = playerHealth.GetHealth();
        maxHealth = playerHealth.GetMaximumHealth();
        healthText.text = currentHealth + "/" + maxHealth;
    }

    private void Update()
    {
        // Opens while the action is held rather than on press; the activeInHierarchy check keeps
        // the sound from replaying every frame, and the pause check blocks opening while paused.
        if (panelAction.IsPressed() && !statPanel.activeInHierarchy && !Pause_Manager.isPaused)
        {
            AudioManager.instance?.PlaySound("OpenMenu", this.gameObject);
            statPanel.SetActive(true);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            SetPlayerInputsState(false);
        }

        // Release closes the panel even while paused, since only opening checks Pause_Manager.
        if (panelAction.WasReleasedThisFrame() && statPanel.activeInHierarchy)
        {
            AudioManager.instance?.PlaySound("CloseMenu", this.gameObject);
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            SetPlayerInputsState(true);
            statPanel.SetActive(false);
        }
    }

    private void RefreshStatUI(StatType _type, Stat _stat, Dictionary<StatType, Stat> _stats)
    {
        if (statContainer == null)
        {
            Debug.LogWarning("Stat container is null !");
            return;
        }

        // Exactly one of _stat and _stats must be null; when both or neither are set, nothing is
        // drawn.
        if (_stat == null && _stats != null) // Update All stats
        {
            foreach (KeyValuePair<StatType, Stat> pair in _stats)
            {
                DisplayStat(pair.Key, pair.Value);
            }
        }
        else if (_stats == null && _stat != null) // Update a singular stat
        {
            DisplayStat(_type, _stat);
        }
    }
    private void DisplayStat(StatType _type, Stat _stat)
    {
        // The child's name serves as its key, so each stat type maps to one row that is reused on
        // later updates.
        string objName = _type.ToString() + " Stat UI";

        Transform existingChild = statParent.Find(objName);

        if (existingChild != null)
        {
            Debug.Log("Stat already found !");
        }

        GameObject statUI = null;
        // The icon is added only when the row is first created, so later updates add no more
        // icons.
        if (existingChild == null)
        {
            statUI = Instantiate(statUITemplate, statParent);

            GameObject icon = GetStatTextIcon(_type);

            if (icon != null)
            {
                Instantiate(icon, statUI.transform);
            }
        }
        else
        {
            statUI = existingChild.gameObject;
        }

        statUI.name = objName;
        // The value is truncated to int for display, e.g. 12.9 shows as 12.
        statUI.GetComponent<TextMeshProUGUI>().text = _stat.ToString(_type) + " :<pos=60%>" + ((int)_stat.GetValue());
    }
    private void DisplayStatText(string _statName, string _statValue)
    {

        GameObject sliding_Text = Instantiate(slidingText, canvas);
        sliding_Text.SetActive(false);
        Sliding_Text sliding = sliding_Text.GetComponent<Sliding_Text>();
        sliding.textElement.text = _statName + " +" + _statValue;
        sliding_Text.SetActive(true);

        sliding.Setup();
    }
    
    private void SetPlayerInputsState(bool _enable)
    {
        foreach (InputAction inputAction in playerActions)
        {
            if (inputAction != null)
            {
                if (_enable)
                {
                    inputAction.Enable();
                }
                else
                {
                    inputAction.Disable();
                }

            }
        }
    }

    private void UpdateHealthText()
    {
        
    }

    /// <summary>
    /// Linear search that returns the icon of the first entry with a matching stat type, or null.
    /// </summary>
    private GameObject GetStatTextIcon(StatType _statType)
    {
        foreach(StatTextIcon statTextIcon in statIcons)
        {
            if (statTextIcon.statType == _statType)
            {
                return statTextIcon.icon;
            }
        }

        return null;
    }
}
