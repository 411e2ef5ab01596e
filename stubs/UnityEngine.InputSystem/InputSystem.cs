// Stand-in for the Unity engine (UnityEngine.InputSystem): the project-wide actions asset, action references, devices and onActionChange.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        static InputActionAsset projectWide;
        /// <summary>The project-wide actions: an action exists for every name that the code looks up.</summary>
        public static InputActionAsset actions { get => projectWide ??= InputActionAsset.CreateProjectWide(); set => projectWide = value; }
        public static event Action<object, InputActionChange> onActionChange;
        public static ReadOnlyArray<InputDevice> devices => new(Device.Devices().ToArray());
        public static TDevice GetDevice<TDevice>() where TDevice : InputDevice => Device.Devices().OfType<TDevice>().FirstOrDefault();

        internal static void NotifyChange(object obj, InputActionChange change)
        {
            if (onActionChange == null) return;
            foreach (var d in onActionChange.GetInvocationList())
            {
                try { ((Action<object, InputActionChange>)d)(obj, change); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly Dictionary<string, InputAction> actions = new(StringComparer.OrdinalIgnoreCase);
        internal IEnumerable<InputAction> all => actions.Values.ToArray();

        internal static InputActionAsset CreateProjectWide()
        {
            var asset = CreateInstance<InputActionAsset>();
            asset.name = "InputSystem_Actions";
            return asset;
        }

        /// <summary>"Name" or "Map/Name"; the action is created (enabled, with default bindings) on first lookup.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (string.IsNullOrWhiteSpace(actionNameOrId))
            {
                if (throwIfNotFound) throw new ArgumentException("No action name given", nameof(actionNameOrId));
                return null;
            }
            string key = actionNameOrId.Trim();
            int slash = key.LastIndexOf('/');
            // Only the part after the last slash names the action, so "Player/Jump" and "UI/Jump"
            // give one shared action, and a string holding an action id is taken as a name; Unity
            // keeps maps apart and also finds actions by id.
            if (slash >= 0) key = key[(slash + 1)..];
            if (actions.TryGetValue(key, out var found)) return found;
            // An unknown name makes a new action here instead of returning null or throwing as
            // Unity does, so throwIfNotFound only matters for an empty or blank name.
            var action = new InputAction(key) { asset = this };
            AddDefaultBindings(action);
            action.SetEnabledSilently(true);
            return actions[key] = action;
        }
        public void Enable() { foreach (var a in all) a.Enable(); }
        public void Disable() { foreach (var a in all) a.Disable(); }

        const string KM = "Keyboard&Mouse", GP = "Gamepad";
        static readonly Dictionary<string, (string km, string gp)> defaults = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Look"] = ("<Mouse>/delta", "<Gamepad>/rightStick"),
            ["Attack"] = ("<Mouse>/leftButton", "<Gamepad>/rightTrigger"),
            ["Aim"] = ("<Mouse>/rightButton", "<Gamepad>/leftTrigger"),
            ["Interact"] = ("<Keyboard>/e", "<Gamepad>/buttonWest"),
            ["Jump"] = ("<Keyboard>/space", "<Gamepad>/buttonSouth"),
            ["Crouch"] = ("<Keyboard>/c", "<Gamepad>/buttonEast"),
            ["Sprint"] = ("<Keyboard>/leftShift", "<Gamepad>/leftStickPress"),
            ["Dash"] = ("<Keyboard>/q", "<Gamepad>/rightShoulder"),
            ["Escape"] = ("<Keyboard>/escape", "<Gamepad>/start"),
            ["Point"] = ("<Mouse>/position", null),
            ["ChangeWeapon"] = ("<Mouse>/scroll", "<Gamepad>/dpad"),
            ["ChangeFireMode"] = ("<Keyboard>/b", "<Gamepad>/buttonNorth"),
            ["ViewMap"] = ("<Keyboard>/m", "<Gamepad>/select"),
            ["StatPanel"] = ("<Keyboard>/tab", "<Gamepad>/leftShoulder"),
            ["Generate Map"] = ("<Keyboard>/g", null),
            ["Panel"] = ("<Keyboard>/p", null),
            ["Network info"] = ("<Keyboard>/f1", null),
            ["Prediction"] = ("<Keyboard>/f2", null),
            ["Correction"] = ("<Keyboard>/f4", null),
            ["SupBulletsInpact"] = ("<Keyboard>/k", null),
            ["WeaponMode"] = ("<Keyboard>/l", null),
        };

        /// <summary>Move: a WASD/arrows 2DVector composite and the left stick; ViewMap: Hold and Press interactions;
        /// known names: a keyboard or mouse binding and a gamepad binding; other names: the key of their first letter.</summary>
        static void AddDefaultBindings(InputAction a)
        {
            if (a.name.Equals("Move", StringComparison.OrdinalIgnoreCase))
            {
                a.AddBinding("2DVector", name: "WASD", composite: true);
                foreach (var (part, key, arrow) in new[] { ("up", "w", "upArrow"), ("down", "s", "downArrow"), ("left", "a", "leftArrow"), ("right", "d", "rightArrow") })
                {
                    a.AddBinding("<Keyboard>/" + key, groups: KM, name: part, part: true);
                    a.AddBinding("<Keyboard>/" + arrow, groups: KM, name: part, part: true);
                }
                a.AddBinding("<Gamepad>/leftStick", groups: GP);
                return;
            }
            string interactions = a.name.Equals("ViewMap", StringComparison.OrdinalIgnoreCase) ? "Hold,Press" : "";
            if (!defaults.TryGetValue(a.name, out var d))
            {
                char c = a.name.FirstOrDefault(char.IsLetterOrDigit);
                d = ("<Keyboard>/" + (c == default ? "space" : char.ToLowerInvariant(c).ToString()), null);
            }
            a.AddBinding(d.km, interactions, KM);
            if (d.gp != null) a.AddBinding(d.gp, interactions, GP);
        }
    }

    public class InputActionReference : ScriptableObject
    {
        InputAction direct;
        string projectWideName;
        /// <summary>An action of InputSystem.actions is looked up by name, so the reference follows a fresh asset after Device.Reset.</summary>
        public InputAction action => projectWideName != null ? InputSystem.actions.FindAction(projectWideName) : direct;
        public void Set(InputAction action)
        {
            bool projectWide = action?.asset != null && ReferenceEquals(action.asset, InputSystem.actions);
            projectWideName = projectWide ? action.name : null;
            direct = projectWide ? null : action;
            name = action?.name ?? "";
        }
        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }
    }
}
