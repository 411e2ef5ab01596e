// Stand-in for the Unity engine (UnityEngine.InputSystem): keyboard, mouse and gamepad with plain controls that the device stand-in presses.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputDevice
    {
        readonly Dictionary<string, InputControl> controls = new(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> vectors = new(StringComparer.OrdinalIgnoreCase) { "delta", "position", "scroll", "leftStick", "rightStick", "dpad" };
        public string name => GetType().Name;
        /// <summary>True when one of its controls was pressed or released in this frame.</summary>
        public bool wasUpdatedThisFrame { get { int now = Device.Now(); return controls.Values.Any(c => c.state.pressFrame == now || c.state.releaseFrame == now); } }
        /// <summary>The control at a path below the device, e.g. "f3" or "rightButton"; created on first use.</summary>
        public InputControl this[string path] => Control(path);
        internal IEnumerable<InputControl> all => controls.Values;

        /// <summary>
        /// Any unknown path makes and stores a new control, where the Input System throws for a
        /// path the device lacks.
        /// </summary>
        internal InputControl Control(string path)
        {
            path = path.Trim('/');
            if (controls.TryGetValue(path, out var c)) return c;
            c = vectors.Contains(path) ? new Vector2Control() : this is Keyboard ? new KeyControl() : new ButtonControl();
            c.name = path; c.device = this;
            return controls[path] = c;
        }
        internal T Control<T>(string path) where T : InputControl => (T)Control(path);
        public override string ToString() => name;
    }

    public class Keyboard : InputDevice
    {
        AnyKeyControl any;
        public static Keyboard current => Device.keyboard;
        public AnyKeyControl anyKey => any ??= new AnyKeyControl { name = "anyKey", device = this };
        public KeyControl f3Key => Control<KeyControl>("f3");
        public KeyControl escapeKey => Control<KeyControl>("escape");
    }

    public class Mouse : InputDevice
    {
        public static Mouse current => Device.mouse;
        public ButtonControl leftButton => Control<ButtonControl>("leftButton");
        public ButtonControl rightButton => Control<ButtonControl>("rightButton");
        public ButtonControl middleButton => Control<ButtonControl>("middleButton");
        public Vector2Control delta => Control<Vector2Control>("delta");
        /// <summary>
        /// Reads zero unless Device.Hold gives it a value, unlike a real mouse, whose position
        /// reports the pointer's screen coordinates.
        /// </summary>
        public Vector2Control position => Control<Vector2Control>("position");
        public Vector2Control scroll => Control<Vector2Control>("scroll");
    }

    /// <summary>None is connected unless Device.ConnectGamepad is called.</summary>
    public class Gamepad : InputDevice
    {
        public static Gamepad current => Device.gamepad;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public abstract class InputControl
    {
        internal readonly Actuation state = new();
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        public string path => $"/{device?.name}/{name}";
        public override string ToString() => path;
    }

    public class ButtonControl : InputControl
    {
        public virtual bool isPressed { get { Device.Sync(); return state.held; } }
        public virtual bool wasPressedThisFrame => state.pressFrame == Device.Now();
        public virtual bool wasReleasedThisFrame => state.releaseFrame == Device.Now();
        public bool IsPressed() => isPressed;
        public float ReadValue() => isPressed ? Actuation.Read<float>(true, state.value, state.hasValue) : 0f;
    }
    public class KeyControl : ButtonControl { }

    /// <summary>Pressed while any key is held; pressed this frame when any key was.</summary>
    public class AnyKeyControl : ButtonControl
    {
        IEnumerable<ButtonControl> keys => device.all.OfType<ButtonControl>();
        public override bool isPressed => keys.Any(k => k.isPressed);
        public override bool wasPressedThisFrame => keys.Any(k => k.wasPressedThisFrame);
        public override bool wasReleasedThisFrame => keys.Any(k => k.wasReleasedThisFrame) && !isPressed;
    }

    public class Vector2Control : InputControl
    {
        /// <summary>While held: the value given to Device.Hold, or (0,1); zero otherwise.</summary>
        public Vector2 ReadValue() { Device.Sync(); return Actuation.Read<Vector2>(state.held, state.value, state.hasValue); }
    }
}
