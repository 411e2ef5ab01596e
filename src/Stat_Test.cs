/*
 * Test driver that copies PlayerStats' stats into the StatContainer and hides a panel on Start. It
 * then toggles the panel each frame the input action named Panel is pressed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class Stat_Test : MonoBehaviour
{
    [SerializeField] private StatClass_SO statClass;
    [SerializeField] private PlayerStats playerStats;
    [SerializeField] private StatContainer statContainer;
    [SerializeField] private GameObject panel;

    private InputAction panelAction;
    private void Start()
    {
        panelAction = InputSystem.actions.FindAction("Panel");

        // If PlayerStats has not loaded yet, its dictionary is empty and nothing is copied.
        statContainer.SetStat(playerStats.stats);
        panel.SetActive(false);
    }

    private void Update()
    {
        if (panelAction.WasPressedThisFrame())
        {
            panel.SetActive(!panel.activeInHierarchy);
        }
    }
}
