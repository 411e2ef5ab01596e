/*
 * Lets a player rebind one binding of an input action and keeps the result in PlayerPrefs. Start
 * picks the Keyboard&Mouse binding, or the named composite part, as the one to edit, applies any
 * saved override and shows the key. The rebind button then runs an interactive rebind on that
 * index. The label instead shows the binding for the device group in current use, and it refreshes
 * whenever any action is performed.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using System;
using TMPro;

public class Keybinds_Settings_Panel : MonoBehaviour
{
    [SerializeField] private InputActionReference actionReference;
    [SerializeField] private string compositePart = "";
    [SerializeField] private TMP_Text keyLabel;
    [SerializeField] private Button rebindButton;

    private int resolvedBindingIndex;
    private InputActionRebindingExtensions.RebindingOperation rebindOperation;

    private void Start()
    {
        // This runs before resolvedBindingIndex is set, so a lookup that finds nothing falls back
        // to its default of 0.
        resolvedBindingIndex = GetBindingIndex();
        LoadBindingOverride();
        UpdateLabel();

        rebindButton.onClick.AddListener(StartRebind);

        InputSystem.onActionChange += OnActionChange;
    }

    private void OnActionChange(object obj, InputActionChange change)
    {
        if (change == InputActionChange.ActionPerformed)
            UpdateLabel();
    }

    private string GetCurrentGroup()
    {
        var gamepad = InputSystem.GetDevice<Gamepad>();
        // The gamepad counts as current only when it is the last entry of InputSystem.devices;
        // otherwise the keyboard and mouse group is used.
        if (gamepad != null && gamepad == InputSystem.devices[InputSystem.devices.Count - 1])
            return "Gamepad";
        return "Keyboard&Mouse";
    }

    private void StartRebind()
    {
        actionReference.action.Disable();
        keyLabel.text = "...";

        // The action is disabled first because interactive rebinding works on a disabled action.
        // Escape cancels, and after a match the operation waits 0.1 s for a better candidate.
        rebindOperation = actionReference.action.PerformInteractiveRebinding(resolvedBindingIndex)
            .WithCancelingThrough("<Keyboard>/escape")
            .OnMatchWaitForAnother(0.1f)
            .OnComplete(operation => RebindComplete())
            .OnCancel(operation => RebindCancelled())
            .Start();
    }

    private int GetBindingIndexForGroup(string group)
    {
        var bindings = actionReference.action.bindings;

        for (int i = 0; i < bindings.Count; i++)
        {
            bool matchesGroup = bindings[i].groups.Contains(group);

            if (string.IsNullOrEmpty(compositePart))
            {
                if (matchesGroup && !bindings[i].isComposite && !bindings[i].isPartOfComposite)
                    return i;
            }
            else
            {
                if (matchesGroup && bindings[i].isPartOfComposite &&
                    bindings[i].name.Equals(compositePart, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
        }

        // With no match, the previously resolved index is returned, so the label can show the
        // edited binding rather than one from the current group.
        return resolvedBindingIndex;
    }

    private int GetBindingIndex()
    {
        return GetBindingIndexForGroup("Keyboard&Mouse");
    }
    private void RebindComplete()
    {
        rebindOperation.Dispose();
        actionReference.action.Enable();
        UpdateLabel();
        // Only a completed rebind is saved; a cancel just re-enables the action and restores the
        // label.
        SaveBindingOverride();
    }

    private void RebindCancelled()
    {
        rebindOperation.Dispose();
        actionReference.action.Enable();
        UpdateLabel();
    }

    public void ResetToDefault()
    {
        actionReference.action.RemoveBindingOverride(resolvedBindingIndex);
        PlayerPrefs.DeleteKey(GetSaveKey());
        UpdateLabel();
    }

    private void SaveBindingOverride()
    {
        // Each row's key holds only its own binding's override, so the rows of one action (the Move
        // parts) load back without undoing one another.
        PlayerPrefs.SetString(GetSaveKey(), actionReference.action.bindings[resolvedBindingIndex].overridePath);
        PlayerPrefs.Save();
    }

    private void LoadBindingOverride()
    {
        string key = GetSaveKey();
        if (PlayerPrefs.HasKey(key))
            actionReference.action.ApplyBindingOverride(resolvedBindingIndex, PlayerPrefs.GetString(key));
    }

    private string GetSaveKey()
    {
        // For example, an action named Jump with binding 2 uses the key keybind_Jump_2.
        return $"keybind_{actionReference.action.name}_{resolvedBindingIndex}";
    }

    private void UpdateLabel()
    {
        string currentGroup = GetCurrentGroup();
        int bindingIndex = GetBindingIndexForGroup(currentGroup);
        keyLabel.text = actionReference.action.GetBindingDisplayString(bindingIndex);
    }

    private void OnDestroy()
    {
        rebindOperation?.Dispose();
        rebindButton.onClick.RemoveListener(StartRebind);
        InputSystem.onActionChange -= OnActionChange;
    }
}
