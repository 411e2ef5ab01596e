// Stand-in for the Unity engine (UnityEngine): Animator keeps its parameters; the state named by Play, CrossFade or
// SetTrigger advances its normalizedTime with time (states last one second unless SetStateLength says otherwise).
// AnimationCurve evaluates its keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }
    public class Avatar : Object { }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        /// <summary>
        /// speed and loop are fixed in this stub; Unity reports the state's own values.
        /// </summary>
        public float speed => 1f;
        public bool IsName(string name) => state == name;
        public int shortNameHash => Animator.StringToHash(state ?? "");
        public bool loop => false;
    }

    public class Animator : Behaviour
    {
        Dictionary<string, object> parameters = new();
        Dictionary<string, float> lengths = new();
        string state = "Entry";
        float stateTime;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool isInitialized => true;

        public static int StringToHash(string name) { unchecked { int h = 23; foreach (var c in name) h = h * 31 + c; return h; } }
        /// <summary>How long a state lasts, in seconds (the start sets it where a clip's length matters).</summary>
        public void SetStateLength(string stateName, float seconds) => lengths[stateName] = seconds;
        float Length(string s) => lengths.TryGetValue(s, out var l) ? l : 1f;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { state = stateName; stateTime = (float.IsNegativeInfinity(normalizedTime) ? 0 : normalizedTime) * Length(stateName); }
        /// <summary>
        /// This stub jumps to the state with no blend, so IsInTransition stays false, unlike Unity,
        /// which blends over duration.
        /// </summary>
        public void CrossFade(string stateName, float duration, int layer = -1, float normalizedTime = 0f) => Play(stateName, layer, normalizedTime);
        public void CrossFadeInFixedTime(string stateName, float duration, int layer = -1) => Play(stateName, layer);
        /// <summary>
        /// This stub also plays a state named like the trigger. In Unity a trigger only sets the
        /// parameter, and the controller's transitions pick the state.
        /// </summary>
        public void SetTrigger(string name) { parameters[name] = true; Play(name); }
        public void ResetTrigger(string name) => parameters[name] = false;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => parameters[name] = value;
        /// <summary>
        /// The damping arguments are ignored: the value is set at once, unlike Unity, which moves
        /// toward it over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetLayerWeight(int layer, float weight) { }
        public void Rebind() { state = "Entry"; stateTime = 0; }
        public void Update(float deltaTime) => stateTime += deltaTime * speed;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { state = state, length = Length(state), normalizedTime = stateTime / Length(state) };
        public bool IsInTransition(int layer) => false;
        internal override void EngineUpdate(float dt) => stateTime += dt * speed;
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = Array.Empty<Keyframe>();
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? Array.Empty<Keyframe>(); Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time)); }
        public int length => keys.Length;
        public Keyframe this[int index] => keys[index];
        /// <summary>
        /// This stub adds a second key at a time that already has one. Unity adds none and returns
        /// -1.
        /// </summary>
        public void AddKey(float time, float value) { var l = new List<Keyframe>(keys) { new Keyframe(time, value) }; l.Sort((a, b) => a.time.CompareTo(b.time)); keys = l.ToArray(); }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) { float s = (v1 - v0) / (t1 - t0); return new AnimationCurve(new Keyframe(t0, v0, 0, s), new Keyframe(t1, v1, s, 0)); }
        public static AnimationCurve EaseInOut(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve Constant(float t0, float t1, float v) => new AnimationCurve(new Keyframe(t0, v), new Keyframe(t1, v));

        /// <summary>Hermite interpolation between the keys around time, clamped at the ends.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            var last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (keys[i].time < time) i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    public enum GradientMode { Blend, Fixed }
    [Serializable] public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
    [Serializable] public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public GradientMode mode { get; set; }
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
        public Color Evaluate(float t)
        {
            // This stub ignores alphaKeys and mode, so alpha comes from the color keys and Fixed
            // still blends. Unity applies the alpha keys and steps in Fixed mode.
            Color c = colorKeys[0].color;
            for (int i = 1; i < colorKeys.Length; i++)
                if (t <= colorKeys[i].time) { var a = colorKeys[i - 1]; var b = colorKeys[i]; c = Color.Lerp(a.color, b.color, (t - a.time) / Mathf.Max(b.time - a.time, 1e-6f)); break; }
                else c = colorKeys[i].color;
            return c;
        }
    }
}
