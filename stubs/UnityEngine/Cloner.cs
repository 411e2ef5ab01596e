// Stand-in for the Unity engine (UnityEngine): Instantiate. Each component is created anew (its field initializers run)
// and gets the fields that Unity serializes (public or [SerializeField]); references inside the original are remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so) return CloneScriptable(so);
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var was = Engine.buildingAsset;
            Engine.buildingAsset = parent != null ? parent.gameObject.asset : false;
            GameObject root;
            Engine.loading++;
            try
            {
                root = CreateTree(srcGo, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c && pair.Key is not Transform) CopyFields(c, (Component)pair.Value, map);
                root.name = srcGo.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, worldStays);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
            }
            finally { Engine.loading--; Engine.buildingAsset = was; }
            if (root.activeInHierarchy) Engine.Activate(root);
            return (Object)map[original];
        }

        static GameObject CreateTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform) { tag = src.tag, layer = src.layer };
            map[src] = go;
            map[src.transform] = go.transform;
            CopyFields(src.transform, go.transform, map);
            if (!src.activeSelf) go.SetActive(false);
            foreach (var c in src.components.Skip(1))
                if (!c.destroyed) map[c] = go.AddComponentRaw(c.GetType());
            foreach (var child in src.transform.children.ToArray())
            {
                var cg = CreateTree(child.gameObject, map);
                cg.transform.parentTransform = go.transform;
                go.transform.children.Add(cg.transform);
            }
            return go;
        }

        static ScriptableObject CloneScriptable(ScriptableObject so)
        {
            var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
            CopyFields(so, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            copy.name = so.name + "(Clone)";
            return copy;
        }

        static bool EngineType(Type t) => t.Assembly == typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

        /// <summary>The fields that Unity serializes; for the engine's own components, all their state.</summary>
        internal static FieldInfo[] Serialized(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (EngineType(t) ? f.IsInitOnly : !(f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference)))) continue;
                    if (!EngineType(t) && !Serializable(f.FieldType)) continue;
                    list.Add(f);
                }
            return fieldCache[type] = list.ToArray();
        }
        static bool Serializable(Type t)
        {
            // Nested collections such as int[][] or List<List<int>> pass this test and get copied,
            // but Unity does not serialize nested collections, so a clone there keeps its
            // initializer's value.
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
            // Interface-typed fields and System value types such as DateTime are copied here too;
            // Unity serializes neither, except an interface field marked [SerializeReference].
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || EngineType(t) || t.IsInterface
                || t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Namespace == "System";
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Serialized(src.GetType())) f.SetValue(dst, CloneValue(f.GetValue(src), map));
            if (src is Behaviour sb) ((Behaviour)dst).enabled = sb.enabled;
        }

        static object CloneValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (map.TryGetValue(v, out var seen)) return seen;
            if (t.IsArray)
            {
                var src = (Array)v;
                var arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(CloneValue(src.GetValue(i), map), i);
                return arr;
            }
            if (v is IDictionary && t.IsGenericType) return Activator.CreateInstance(t, v);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) list.Add(CloneValue(e, map));
                return list;
            }
            if (t.IsValueType) return t.Namespace == "System" || EngineType(t) && Plain(t) ? v : CopyInto(v, RuntimeHelpers.GetUninitializedObject(t), map);
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return v;
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            // Recording the copy makes two fields that share one [Serializable] object share its
            // copy as well; Unity serializes such objects by value, so without
            // [SerializeReference] each field there gets a copy of its own.
            map[v] = copy;
            return CopyInto(v, copy, map);
        }
        /// <summary>A struct of numbers only (Vector3, Color...): copied as it is.</summary>
        static bool Plain(Type t) => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum || f.FieldType.IsValueType && f.FieldType != t && Plain(f.FieldType));
        static object CopyInto(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Serialized(src.GetType())) f.SetValue(dst, CloneValue(f.GetValue(src), map));
            return dst;
        }
    }
}
