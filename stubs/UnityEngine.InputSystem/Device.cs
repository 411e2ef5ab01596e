// Stand-in for the Unity engine (UnityEngine.InputSystem): the device stand-in (keyboard, mouse, gamepad) that the start and the tests drive.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Presses, holds and releases actions (by name, e.g. "Jump") or controls (by path, e.g. "&lt;Keyboard&gt;/f3").
    /// An input given between two Engine.Step calls counts for the next frame; one given during a frame counts for that frame.
    /// Call it on the thread that runs Engine.Step.
    /// </summary>
    public static class Device
    {
        internal static Keyboard keyboard = new();
        internal static Mouse mouse = new();
        internal static Gamepad gamepad;
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebinds = new();
        static int lastFrame;

        /// <summary>
        /// A one-frame press: the action becomes pressed (started and performed fire now, WasPressedThisFrame is true in the
        /// frame it counts for) and is released at the end of that frame (canceled fires, WasReleasedThisFrame is true in the
        /// frame after). A control path presses that control and every action bound to it (a Move part gives its direction);
        /// while a rebinding operation waits, a control path goes to it instead (see RebindWith).
        /// An action name also presses the keyboard/mouse control of its first plain binding.
        /// </summary>
        public static void Press(string actionOrPath) => Actuate(actionOrPath, null, true);
        /// <summary>Pressed until Release. ReadValue&lt;Vector2&gt; is value, or (0,1) when none is given; ReadValue&lt;float&gt; is 1,
        /// or value's magnitude. Holding an action that is already held changes its value (performed fires again).</summary>
        public static void Hold(string actionOrPath, Vector2? value = null) => Actuate(actionOrPath, value, false);
        /// <summary>Releases a held action or control now: canceled fires, WasReleasedThisFrame is true in the frame it counts for.</summary>
        public static void Release(string actionOrPath)
        {
            Sync();
            if (string.IsNullOrWhiteSpace(actionOrPath)) return;
            string name = actionOrPath.Trim();
            if (IsPath(name))
            {
                ReleaseControl(FindControl(name), Frame);
                foreach (var (a, _) in BoundTo(name)) a.Deactuate(Frame);
            }
            else
            {
                var action = InputSystem.actions.FindAction(name);
                action.Deactuate(Frame);
                ReleaseControl(MirrorControl(action), Frame);
            }
        }

        /// <summary>Gives a control path ("&lt;Keyboard&gt;/j"; a bare "j" means "&lt;Keyboard&gt;/j") to the rebinding operations
        /// that have started: the canceling path cancels them, any other becomes the override of their binding and
        /// OnComplete runs. Returns false when no operation was waiting.</summary>
        public static bool RebindWith(string path)
        {
            Sync();
            if (rebinds.Count == 0 || string.IsNullOrWhiteSpace(path)) return false;
            path = path.Trim();
            if (!IsPath(path)) path = "<Keyboard>/" + path;
            foreach (var op in rebinds.ToArray()) op.Take(path);
            return true;
        }

        /// <summary>Adds a gamepad (the last device in InputSystem.devices; Gamepad.current).</summary>
        public static Gamepad ConnectGamepad() => gamepad ??= new Gamepad();
        public static void DisconnectGamepad() => gamepad = null;

        /// <summary>A fresh start, for tests after Engine.Reset: a new InputSystem.actions (no overrides, all enabled),
        /// new keyboard and mouse, no gamepad, no waiting rebinding.</summary>
        public static void Reset()
        {
            InputSystem.actions = InputActionAsset.CreateProjectWide();
            keyboard = new Keyboard(); mouse = new Mouse(); gamepad = null;
            rebinds.Clear();
            lastFrame = Time.frameCount;
        }

        internal static IEnumerable<InputDevice> Devices()
        {
            yield return keyboard;
            yield return mouse;
            if (gamepad != null) yield return gamepad;
        }

        /// <summary>The frame that an input given now counts for.</summary>
        internal static int Frame => Engine.InFrame ? Time.frameCount : Time.frameCount + 1;
        internal static int Now() { Sync(); return Time.frameCount; }
        /// <summary>Engine.Reset restarts frameCount: states from before it are forgotten.</summary>
        internal static void Sync()
        {
            if (Time.frameCount < lastFrame)
            {
                foreach (var a in InputSystem.actions.all) a.ClearState();
                foreach (var c in Devices().SelectMany(d => d.all)) c.state.Clear();
            }
            lastFrame = Time.frameCount;
        }

        static bool IsPath(string s) => s.StartsWith("<");

        static void Actuate(string actionOrPath, Vector2? value, bool tap)
        {
            Sync();
            if (string.IsNullOrWhiteSpace(actionOrPath)) return;
            string name = actionOrPath.Trim();
            if (IsPath(name))
            {
                if (RebindWith(name)) return;
                ActuateControl(FindControl(name), value, tap);
                foreach (var (a, b) in BoundTo(name))
                    ActuateAction(a, value ?? (b.isPartOfComposite ? Direction(b.name) : null), tap, b.interactions);
            }
            else
            {
                var action = InputSystem.actions.FindAction(name);
                ActuateAction(action, value, tap, string.Join(",", action.bindingList.Select(b => b.interactions)));
                ActuateControl(MirrorControl(action), value, tap);
            }
        }

        static void ActuateAction(InputAction a, Vector2? value, bool tap, string interactions)
        {
            if (!a.Actuate(value, tap, interactions) || !tap) return;
            int id = a.state.id;
            Engine.endOfFrame.Add(() => { if (a.state.id == id && a.state.auto) a.Deactuate(Time.frameCount + 1); });
        }
        static void ActuateControl(InputControl c, Vector2? value, bool tap)
        {
            if (c == null || !c.state.Begin(value, tap)) return;
            c.state.pressFrame = Frame;
            if (!tap) return;
            int id = c.state.id;
            Engine.endOfFrame.Add(() => { if (c.state.id == id && c.state.auto) ReleaseControl(c, Time.frameCount + 1); });
        }
        static void ReleaseControl(InputControl c, int frame) { if (c != null && c.state.End()) c.state.releaseFrame = frame; }

        /// <summary>"&lt;Keyboard&gt;/f3", "&lt;Mouse&gt;/rightButton", "&lt;Gamepad&gt;/buttonSouth" (null without a gamepad).</summary>
        static InputControl FindControl(string path)
        {
            int close = path.IndexOf('>');
            if (close < 0) return null;
            string device = path[1..close], rest = path[(close + 1)..].Trim('/');
            InputDevice d = device.ToLowerInvariant() switch { "keyboard" => keyboard, "mouse" or "pointer" => mouse, "gamepad" => gamepad, _ => null };
            return d == null || rest.Length == 0 ? null : d.Control(rest);
        }
        static InputControl MirrorControl(InputAction action)
        {
            var b = action.bindingList.FirstOrDefault(x => !x.isComposite && !x.isPartOfComposite && x.groups.Contains("Keyboard&Mouse"));
            return b.effectivePath == null ? null : FindControl(b.effectivePath);
        }
        static IEnumerable<(InputAction, InputBinding)> BoundTo(string path)
        {
            foreach (var a in InputSystem.actions.all)
                foreach (var b in a.bindingList)
                    if (!b.isComposite && string.Equals(b.effectivePath, path, StringComparison.OrdinalIgnoreCase)) { yield return (a, b); break; }
        }
        static Vector2? Direction(string part) => part?.ToLowerInvariant() switch
        {
            "up" => new Vector2(0f, 1f), "down" => new Vector2(0f, -1f), "left" => new Vector2(-1f, 0f), "right" => new Vector2(1f, 0f), _ => null
        };
    }
}
