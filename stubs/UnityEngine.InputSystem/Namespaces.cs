// Stand-in for the Unity engine (UnityEngine.InputSystem.Utilities, .LowLevel, .Interactions): the small types that src imports from them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>A read-only view of an array (bindings, devices).</summary>
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] array;
        public ReadOnlyArray(TValue[] array) { this.array = array ?? new TValue[0]; }
        public int Count => array?.Length ?? 0;
        public TValue this[int index] => array[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? new TValue[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public static class InputState
    {
        /// <summary>One input update per frame here.</summary>
        public static uint updateCount => (uint)Time.frameCount;
    }
}

namespace UnityEngine.InputSystem.Interactions
{
    /// <summary>CallbackContext.interaction when the device stand-in holds an action whose binding lists "Hold".</summary>
    public class HoldInteraction : IInputInteraction { public float duration; public float pressPoint; }
    /// <summary>CallbackContext.interaction when the device stand-in presses (taps) an action whose binding lists "Press".</summary>
    public class PressInteraction : IInputInteraction { public float pressPoint; }
}
