/*
 * Writes a prompt of the form [ keys ] message every frame. It lists the display names of the keys
 * bound to each required action, for whichever device group was used last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;


public class Tuto_Txt: MonoBehaviour
{

    [SerializeField] private string message;
    [SerializeField] private string separator = "";
    [SerializeField] private TMP_Text txt;
    [SerializeField] private InputActionReference[] requiredActions;

    /// <summary>
    /// The field is static, so every instance shares it; it stays unchanged on frames with no
    /// qualifying input.
    /// </summary>
    private static string lastKnownGroup = "Keyboard&Mouse";

    public static List<string> GetAllKeyNames(InputActionReference actionReference)
    {
        var gamepad = InputSystem.GetDevice<Gamepad>();
        var mouse = InputSystem.GetDevice<Mouse>();
        var keyboard = InputSystem.GetDevice<Keyboard>();

        // Gamepad activity this frame takes priority; otherwise, mouse movement with a squared
        // delta above 0.5 or any key press switches back to Keyboard&Mouse.
        if (gamepad != null && gamepad.wasUpdatedThisFrame)
        {
            lastKnownGroup = "Gamepad";
        }
        else if (mouse != null && mouse.delta.ReadValue().sqrMagnitude > 0.5f)
        {
            lastKnownGroup = "Keyboard&Mouse";
        }
        else if (keyboard != null && keyboard.anyKey.wasPressedThisFrame)
        {
            lastKnownGroup = "Keyboard&Mouse";
        }

        string currentGroup = lastKnownGroup;

        var bindings = actionReference.action.bindings;
        var keyNames = new List<string>();
        bool foundComposite = false;

        for (int i = 0; i < bindings.Count; i++)
        {
            var binding = bindings[i];

            if (binding.isComposite)
            {
                foundComposite = true;
                continue;
            }

            if (binding.isPartOfComposite)
            {
                // Composite parts on arrow-key paths are skipped, and the other parts count only
                // after a composite header has been seen and only for the current group.
                if (!binding.path.Contains("Arrow") && !binding.path.Contains("arrow"))
                {
                    if (foundComposite && binding.groups.Contains(currentGroup))
                    {
                        string keyName = actionReference.action.GetBindingDisplayString(i);
                        if (!keyNames.Contains(keyName))
                            keyNames.Add(keyName);
                    }
                }
                continue;
            }

            if (!binding.groups.Contains(currentGroup))
                continue;

            string name = actionReference.action.GetBindingDisplayString(i);
            if (!keyNames.Contains(name))
                keyNames.Add(name);
        }

        // An action with no binding in the group shows a single ?.
        return keyNames.Count > 0 ? keyNames : new List<string> { "?" };
    }

    private void Update()
    {
        List<string> allKeys = new List<string>();

        foreach (var action in requiredActions)
        {
            var keyNames = GetAllKeyNames(action);
            allKeys.AddRange(keyNames);
        }

        // For example, keys W and Space, separator / and message Jump give [ W/Space ] Jump; the
        // default empty separator runs the names together.
        txt.text = $"[ {string.Join(separator, allKeys)} ] {message}";
    }
}
