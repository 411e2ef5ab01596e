// Stand-in for the Unity engine (UnityEngine): GameObject with components, activation, tags and layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type t) { m_Type0 = t; }
        public RequireComponent(Type t, Type t1) { m_Type0 = t; m_Type1 = t1; }
        public RequireComponent(Type t, Type t1, Type t2) { m_Type0 = t; m_Type1 = t1; m_Type2 = t2; }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new();
        [NonSerialized] internal bool asset, dontDestroy;
        bool active = true;
        /// <summary>
        /// Any string can be set as the tag here, while Unity treats setting a tag that is not
        /// defined in the project's tag list as an error.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept as the layer here, while Unity accepts only layers 0 to 31 and reports
        /// an error for any other value.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            asset = Engine.buildingAsset;
            var tr = rect ? new RectTransform() : new Transform();
            tr.gameObject = this;
            components.Add(tr);
            if (!asset) Engine.objects.Add(this);
        }

        /// <summary>Creates a prefab asset: it and its children take no part in the loop until instantiated.</summary>
        public static GameObject CreateAsset(string name) { var was = Engine.buildingAsset; Engine.buildingAsset = true; try { return new GameObject(name); } finally { Engine.buildingAsset = was; } }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }
        public SceneManagement.Scene scene => new SceneManagement.Scene(dontDestroy ? "DontDestroyOnLoad" : SceneManagement.SceneManager.activeName);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was && !activeInHierarchy) Engine.Deactivate(this);
            else if (!was && activeInHierarchy) Engine.Activate(this);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = AddComponentRaw(type);
            if (activeInHierarchy) Engine.Activate(this);
            return c;
        }
        internal Component AddComponentRaw(Type type)
        {
            if (type == typeof(RectTransform) && transform is not RectTransform) return ReplaceWithRect();
            if (type == typeof(Transform)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour && !asset) Engine.behaviours.Add((MonoBehaviour)c);
            c.OnAdded();
            return c;
        }
        RectTransform ReplaceWithRect()
        {
            var old = transform;
            var rt = new RectTransform();
            rt.gameObject = this;
            rt.CopyFrom(old);
            rt.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
            foreach (var c in old.children) { c.parentTransform = rt; rt.children.Add(c); }
            components[0] = rt;
            old.destroyed = true;
            return rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && (component is not Object o || o); }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Walk(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var g in child.gameObject.Walk(includeInactive)) yield return g;
        }

        public static GameObject Find(string name)
        {
            foreach (var g in Engine.objects)
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                if (name.Contains('/'))
                {
                    var path = name.TrimStart('/');
                    var first = path.Split('/')[0];
                    if (g.name == first && g.transform.parent == null) { var t = g.transform.Find(path.Substring(first.Length).TrimStart('/')); if (t != null && t.gameObject.activeInHierarchy) return t.gameObject; }
                }
                else if (g.name == name) return g;
            }
            return null;
        }
        /// <summary>
        /// An undefined tag just matches nothing here and gives null, while Unity throws an
        /// exception for a tag that is not defined; FindGameObjectsWithTag below likewise gives an
        /// empty array where Unity throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Engine.objects.FirstOrDefault(g => !g.destroyed && g.activeInHierarchy && g.tag == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(g => !g.destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
    }
}
