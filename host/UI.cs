// The start: small builders for the UI objects that the scenes hold (what a scene file would declare).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static class UI
    {
        public static GameObject Node(string name, Transform parent = null)
        {
            // Creating the object with RectTransform makes it the object's transform from the
            // start, so the UI helpers below that build on Node all get rect layout.
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the local position, rotation and scale, so the child sits at its
            // parent's local origin; with no parent the object stays at the scene root.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }
        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            var t = Node(name, parent).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }
        public static Button Button(string name, Transform parent, UnityAction onClick = null)
        {
            var go = Node(name, parent);
            go.AddComponent<Image>();
            var b = go.AddComponent<Button>();
            // With no action given, the button is built with no listener, and callers can add one
            // later through onClick.
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }
        public static TMP_InputField Input(string name, Transform parent)
        {
            var field = Node(name, parent).AddComponent<TMP_InputField>();
            // The field's text component is a child named after the field plus "Text", so a field
            // "Name" gets a child "NameText".
            field.textComponent = Text(name + "Text", field.transform);
            return field;
        }
        public static Image Image(string name, Transform parent) => Node(name, parent).AddComponent<Image>();
        public static Slider Slider(string name, Transform parent, float min, float max)
        {
            var s = Node(name, parent).AddComponent<Slider>();
            s.minValue = min; s.maxValue = max;
            return s;
        }
        public static Toggle Toggle(string name, Transform parent) => Node(name, parent).AddComponent<Toggle>();
        public static TMP_Dropdown Dropdown(string name, Transform parent) => Node(name, parent).AddComponent<TMP_Dropdown>();

        /// <summary>A renderer with one material instance, for scripts that recolour a mesh.</summary>
        public static MeshRenderer Mesh(string name, Transform parent)
        {
            // A plain GameObject rather than Node, so the mesh gets an ordinary Transform instead
            // of a RectTransform.
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var r = go.AddComponent<MeshRenderer>();
            // The material is named after the object, so "Body" gets a material "Body".
            r.material = new Material((Shader)null) { name = name };
            return r;
        }
    }
}
