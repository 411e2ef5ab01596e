// Stand-in for the Unity engine (UnityEngine.InputSystem): binding display strings, binding overrides saved as JSON, and interactive rebinding completed by the device stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        /// <summary>Started by Start(); the next control given to Device.RebindWith (or a control path given to Device.Press/Hold)
        /// completes it: the canceling path cancels it, any other path becomes the binding's override.</summary>
        public sealed class RebindingOperation : IDisposable
        {
            Action<RebindingOperation> onComplete, onCancel;
            string cancelPath;
            internal int bindingIndex;
            public InputAction action { get; internal set; }
            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }
            /// <summary>The path the binding was rebound to (null until completed).</summary>
            public string selectedPath { get; private set; }
            public float expectedWaitSeconds { get; private set; }

            public RebindingOperation WithCancelingThrough(string binding) { cancelPath = binding; return this; }
            /// <summary>Kept only: the stand-in completes on the first control given.</summary>
            public RebindingOperation OnMatchWaitForAnother(float seconds) { expectedWaitSeconds = seconds; return this; }
            public RebindingOperation OnComplete(Action<RebindingOperation> callback) { onComplete = callback; return this; }
            public RebindingOperation OnCancel(Action<RebindingOperation> callback) { onCancel = callback; return this; }

            public RebindingOperation Start()
            {
                if (action != null && action.enabled)
                    throw new InvalidOperationException($"Cannot rebind action '{action.name}' while it is enabled");
                if (started && !completed && !canceled) return this;
                started = true; completed = canceled = false; selectedPath = null;
                Device.rebinds.Add(this);
                return this;
            }
            public void Cancel()
            {
                if (!started || completed || canceled) return;
                canceled = true;
                Device.rebinds.Remove(this);
                Call(onCancel);
            }
            public void Dispose() => Device.rebinds.Remove(this);

            internal void Take(string path)
            {
                if (!started || completed || canceled) return;
                if (cancelPath != null && string.Equals(cancelPath, path, StringComparison.OrdinalIgnoreCase)) { Cancel(); return; }
                Device.rebinds.Remove(this);
                action.ApplyBindingOverride(bindingIndex, path);
                selectedPath = path;
                completed = true;
                Call(onComplete);
            }
            void Call(Action<RebindingOperation> callback)
            {
                try { callback?.Invoke(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
            => new() { action = action, bindingIndex = bindingIndex < 0 ? 0 : bindingIndex };

        // Display strings: "W", "Space", "Left Shift", "F3", "LMB"; a composite joins its parts ("W/A/S/D").
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex)
        {
            var list = action.bindingList;
            if (bindingIndex < 0 || bindingIndex >= list.Count) throw new ArgumentOutOfRangeException(nameof(bindingIndex));
            if (!list[bindingIndex].isComposite) return DisplayName(list[bindingIndex].effectivePath);
            var parts = list.Skip(bindingIndex + 1).TakeWhile(b => b.isPartOfComposite).GroupBy(b => b.name, StringComparer.OrdinalIgnoreCase)
                .OrderBy(g => Array.IndexOf(new[] { "up", "left", "down", "right" }, g.Key.ToLowerInvariant()) is int i && i >= 0 ? i : 4)
                .Select(g => DisplayName(g.First().effectivePath));
            return string.Join("/", parts);
        }
        internal static string DisplayName(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            string control = path[(path.LastIndexOf('/') + 1)..];
            switch (control)
            {
                case "leftButton": return "LMB";
                case "rightButton": return "RMB";
                case "middleButton": return "MMB";
            }
            // Unity takes display names from the device layout; here they are spelled from the
            // last path segment, capitalising the first letter and putting a space before each
            // capital: "leftShift" gives "Left Shift", "f1" gives "F1", and "buttonSouth" gives
            // "Button South" whatever the gamepad.
            var sb = new StringBuilder();
            for (int i = 0; i < control.Length; i++)
            {
                char c = control[i];
                if (i == 0) sb.Append(char.ToUpperInvariant(c));
                else if (char.IsUpper(c)) sb.Append(' ').Append(c);
                else sb.Append(c);
            }
            return sb.ToString();
        }

        // Overrides.
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            var b = action.bindingList[bindingIndex];
            b.overridePath = path;
            action.bindingList[bindingIndex] = b;
            InputSystem.NotifyChange(action, InputActionChange.BoundControlsChanged);
        }
        /// <summary>Overrides every binding of the group (all bindings when group is null) whose path is the given path (any when null).</summary>
        public static void ApplyBindingOverride(this InputAction action, string newPath, string group = null, string path = null)
        {
            for (int i = 0; i < action.bindingList.Count; i++)
            {
                var b = action.bindingList[i];
                if (b.isComposite) continue;
                if (group != null && !b.groups.Split(';').Contains(group)) continue;
                if (path != null && !string.Equals(b.path, path, StringComparison.OrdinalIgnoreCase)) continue;
                action.ApplyBindingOverride(i, newPath);
            }
        }
        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) => action.ApplyBindingOverride(bindingIndex, (string)null);
        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.bindingList.Count; i++)
                if (action.bindingList[i].overridePath != null) action.RemoveBindingOverride(i);
        }
        public static void RemoveAllBindingOverrides(this InputActionAsset asset) { foreach (var a in asset.all) a.RemoveAllBindingOverrides(); }

        // JSON as Unity writes it: {"bindings":[{"action":"Jump","id":"...","path":"<Keyboard>/j","interactions":"","processors":""}]}.
        sealed class OverrideJson { public string action { get; set; } public string id { get; set; } public string path { get; set; } public string interactions { get; set; } public string processors { get; set; } }
        sealed class OverridesJson { public List<OverrideJson> bindings { get; set; } = new(); }

        public static string SaveBindingOverridesAsJson(this InputAction action) => Save(new[] { action });
        public static string SaveBindingOverridesAsJson(this InputActionAsset asset) => Save(asset.all);
        static string Save(IEnumerable<InputAction> actions)
        {
            var doc = new OverridesJson();
            foreach (var a in actions)
                foreach (var b in a.bindingList.Where(b => b.overridePath != null))
                    doc.bindings.Add(new OverrideJson { action = a.name, id = b.id.ToString(), path = b.overridePath, interactions = "", processors = "" });
            return JsonSerializer.Serialize(doc, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        public static void LoadBindingOverridesFromJson(this InputAction action, string json, bool removeExisting = true) => Load(new[] { action }, json, removeExisting);
        public static void LoadBindingOverridesFromJson(this InputActionAsset asset, string json, bool removeExisting = true) => Load(asset.all, json, removeExisting);
        static void Load(IEnumerable<InputAction> actions, string json, bool removeExisting)
        {
            var list = actions.ToList();
            if (removeExisting) foreach (var a in list) a.RemoveAllBindingOverrides();
            if (string.IsNullOrEmpty(json)) return;
            var doc = JsonSerializer.Deserialize<OverridesJson>(json);
            foreach (var o in doc?.bindings ?? new())
            {
                if (!Guid.TryParse(o.id, out var id)) continue;
                foreach (var a in list)
                {
                    int i = a.bindingList.FindIndex(b => b.id == id);
                    if (i >= 0) a.ApplyBindingOverride(i, o.path);
                }
            }
        }
    }
}
