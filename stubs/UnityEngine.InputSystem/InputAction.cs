// Stand-in for the Unity engine (UnityEngine.InputSystem): actions with bindings, values, phases and events set by the device stand-in.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }
    public enum InputActionChange { ActionEnabled, ActionDisabled, ActionMapEnabled, ActionMapDisabled, ActionStarted, ActionPerformed, ActionCanceled, BoundControlsAboutToChange, BoundControlsChanged }
    public interface IInputInteraction { }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        /// <summary>Null when not overridden.</summary>
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public Guid id { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string effectivePath => overridePath ?? path;
        public bool hasOverrides => overridePath != null;
        public override string ToString() => $"{action}:{effectivePath}";
    }

    /// <summary>The state of a press, for an action or a control; frames are Time.frameCount values.</summary>
    internal sealed class Actuation
    {
        public bool held, hasValue, auto;
        public Vector2 value;
        public int pressFrame = -1, releaseFrame = -1, id;
        /// <summary>True when this starts a new press (false when already held: only the value changes).</summary>
        public bool Begin(Vector2? v, bool tap)
        {
            if (held) { if (v.HasValue) { value = v.Value; hasValue = true; } if (!tap) auto = false; return false; }
            held = true; value = v ?? default; hasValue = v.HasValue; auto = tap; id++;
            return true;
        }
        public bool End() { if (!held) return false; held = false; hasValue = auto = false; value = default; return true; }
        public void Clear() { End(); pressFrame = releaseFrame = -1; }
        /// <summary>Vector2 reads the given value, or (0,1); float reads 1, or the given value's magnitude; bool reads true.</summary>
        public static T Read<T>(bool active, Vector2 value, bool hasValue) where T : struct
        {
            // Unity reads the value of the bound control; here the value comes only from the press
            // state kept in this class, never from a control.
            if (typeof(T) == typeof(Vector2)) return (T)(object)(active ? (hasValue ? value : new Vector2(0f, 1f)) : Vector2.zero);
            if (typeof(T) == typeof(float)) return (T)(object)(active ? (hasValue ? value.magnitude : 1f) : 0f);
            if (typeof(T) == typeof(bool)) return (T)(object)active;
            throw new InvalidOperationException($"Cannot read value of type '{typeof(T).Name}' from an action (stand-in reads Vector2, float and bool)");
        }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            readonly Vector2 value; readonly bool hasValue;
            internal CallbackContext(InputAction action, InputActionPhase phase, IInputInteraction interaction, Vector2 value, bool hasValue)
            { this.action = action; this.phase = phase; this.interaction = interaction; this.value = value; this.hasValue = hasValue; }
            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public IInputInteraction interaction { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public T ReadValue<T>() where T : struct => Actuation.Read<T>(phase != InputActionPhase.Canceled, value, hasValue);
            public bool ReadValueAsButton() => phase != InputActionPhase.Canceled;
        }

        internal readonly List<InputBinding> bindingList = new();
        internal readonly Actuation state = new();
        internal InputActionAsset asset;
        bool performing;
        IInputInteraction interaction;

        /// <summary>A standalone action starts disabled, as in Unity; the actions of InputSystem.actions start enabled.</summary>
        public InputAction(string name = null, string binding = null, string interactions = null)
        {
            this.name = name;
            if (binding != null) AddBinding(binding, interactions);
        }

        public string name { get; }
        public bool enabled { get; private set; }
        public ReadOnlyArray<InputBinding> bindings => new(bindingList.ToArray());
        public event Action<CallbackContext> started, performed, canceled;

        internal void AddBinding(string path, string interactions = null, string groups = "", string name = null, bool composite = false, bool part = false)
        {
            int index = bindingList.Count;
            bindingList.Add(new InputBinding
            {
                path = path, interactions = interactions ?? "", groups = groups ?? "", name = name ?? "", action = this.name,
                isComposite = composite, isPartOfComposite = part, id = StableId($"{this.name}/{index}")
            });
        }
        /// <summary>
        /// Unity gives a new binding a fresh random id; here the id is an MD5 hash of the action
        /// name and binding index, so the second binding of "Jump" (key "Jump/1") gets the same id
        /// in every run, and overrides saved as JSON find it again on load.
        /// </summary>
        static Guid StableId(string key) => new(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(key)));

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            InputSystem.NotifyChange(this, InputActionChange.ActionEnabled);
            if (state.held) { performing = true; Fire(started, InputActionPhase.Started); Fire(performed, InputActionPhase.Performed); }
        }
        public void Disable()
        {
            if (!enabled) return;
            if (performing) { performing = false; Fire(canceled, InputActionPhase.Canceled); interaction = null; }
            enabled = false;
            InputSystem.NotifyChange(this, InputActionChange.ActionDisabled);
        }
        internal void SetEnabledSilently(bool value) => enabled = value;

        public InputActionPhase phase => !enabled ? InputActionPhase.Disabled : performing ? InputActionPhase.Performed : InputActionPhase.Waiting;
        public bool IsPressed() { Device.Sync(); return enabled && state.held; }
        public bool WasPressedThisFrame() => enabled && state.pressFrame == Device.Now();
        public bool WasReleasedThisFrame() => enabled && state.releaseFrame == Device.Now();
        public bool WasPerformedThisFrame() => WasPressedThisFrame();
        public bool WasCompletedThisFrame() => WasReleasedThisFrame();
        public bool triggered => WasPerformedThisFrame();
        public T ReadValue<T>() where T : struct { Device.Sync(); return Actuation.Read<T>(enabled && state.held, state.value, state.hasValue); }
        public override string ToString() => name;

        // Called by the device stand-in.
        internal bool Actuate(Vector2? value, bool tap, string interactions)
        {
            bool fresh = state.Begin(value, tap);
            if (!enabled) return fresh;
            if (!fresh) { if (value.HasValue && performing) Fire(performed, InputActionPhase.Performed); return false; }
            performing = true;
            state.pressFrame = Device.Frame;
            interaction = Interaction(interactions, tap);
            // Both events fire at once on a fresh press whatever the interaction, unlike Unity,
            // where a Hold interaction starts on press and performs only after its duration; so
            // here phase never reads Started, and WasPerformedThisFrame and triggered equal
            // WasPressedThisFrame.
            Fire(started, InputActionPhase.Started);
            Fire(performed, InputActionPhase.Performed);
            return true;
        }
        internal void Deactuate(int frame)
        {
            if (!state.End() || !performing) return;
            performing = false;
            state.releaseFrame = frame;
            Fire(canceled, InputActionPhase.Canceled);
            interaction = null;
        }
        internal void ClearState() { state.Clear(); performing = false; interaction = null; }

        static IInputInteraction Interaction(string interactions, bool tap)
        {
            bool hold = interactions?.Contains("Hold", StringComparison.OrdinalIgnoreCase) == true;
            bool press = interactions?.Contains("Press", StringComparison.OrdinalIgnoreCase) == true;
            if (hold && (!tap || !press)) return new HoldInteraction();
            return press ? new PressInteraction() : null;
        }

        void Fire(Action<CallbackContext> handlers, InputActionPhase p)
        {
            var ctx = new CallbackContext(this, p, interaction, state.value, state.hasValue);
            if (handlers != null)
                foreach (var d in handlers.GetInvocationList())
                {
                    try { ((Action<CallbackContext>)d)(ctx); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            InputSystem.NotifyChange(this, p == InputActionPhase.Started ? InputActionChange.ActionStarted
                : p == InputActionPhase.Performed ? InputActionChange.ActionPerformed : InputActionChange.ActionCanceled);
        }
    }
}
