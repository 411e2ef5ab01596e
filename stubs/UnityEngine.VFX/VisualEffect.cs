// Stand-in for the Unity engine (UnityEngine.VFX): a visual effect keeps its exposed values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        readonly Dictionary<string, object> values = new();
        public bool playing { get; private set; } = true;
        public void Play() => playing = true;
        public void Stop() => playing = false;
        public void Reinit() { }
        public bool HasVector4(string name) => values.ContainsKey(name);
        public void SetVector4(string name, Vector4 v) => values[name] = v;
        public bool HasVector3(string name) => values.ContainsKey(name);
        public void SetVector3(string name, Vector3 v) => values[name] = v;
        public void SetFloat(string name, float v) => values[name] = v;
        public bool HasFloat(string name) => values.ContainsKey(name);
        public void SetVector(string name, Vector4 v) => values[name] = v;
        public bool HasVector(string name) => values.ContainsKey(name);
        /// <summary>Declares an exposed property (the start does this for the effects it builds).</summary>
        public void Expose(string name, object initial) => values[name] = initial;
    }
}
