// Stand-in for the Unity engine (UnityEngine): plain render, camera, light and particle types. They keep their fields and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { public int width { get; set; } public int height { get; set; } }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4);
        public static Texture2D blackTexture { get; } = new Texture2D(4, 4);
    }
    public enum RenderTextureFormat { ARGB32, Default, RFloat, ARGBFloat, R8 }
    public class RenderTexture : Texture
    {
        public bool enableRandomWrite { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        bool created;
        public bool Create() => created = true;
        public void Release() => created = false;
        public bool IsCreated() => created;
    }
    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        /// <summary>
        /// The pivot is dropped, whereas Unity keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new();
        public static int PropertyToID(string name) { if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1; return id; }
        /// <summary>
        /// Always returns a new shader, even for an unknown name, whereas Unity returns null when
        /// no shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalVector(string name, Vector4 value) { }
    }
    /// <summary>Keeps the values set on it (by name or id) so that a reader gets them back.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// Copies only the shader, name and set values, so mainTexture is not copied, whereas Unity
        /// copies it too.
        /// </summary>
        public Material(Material source) { shader = source.shader; foreach (var p in source.values) values[p.Key] = p.Value; name = source.name; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; }
        public bool enableInstancing { get; set; }
        /// <summary>
        /// An id is stored as its number in text, so a value set by name is not found by its
        /// PropertyToID id, whereas Unity treats both as one property.
        /// </summary>
        void Set(object key, object v) => values[key.ToString()] = v;
        T Get<T>(object key) => values.TryGetValue(key.ToString(), out var v) && v is T t ? t : default;
        public void SetColor(string n, Color c) => Set(n, c);
        public void SetColor(int id, Color c) => Set(id, c);
        public Color GetColor(string n) => Get<Color>(n);
        public Color GetColor(int id) => Get<Color>(id);
        public void SetFloat(string n, float v) => Set(n, v);
        public void SetFloat(int id, float v) => Set(id, v);
        public float GetFloat(string n) => Get<float>(n);
        public float GetFloat(int id) => Get<float>(id);
        public void SetInt(string n, int v) => Set(n, v);
        public void SetMatrix(string n, Matrix4x4 m) => Set(n, m);
        public void SetVector(string n, Vector4 v) => Set(n, v);
        public void SetVector(int id, Vector4 v) => Set(id, v);
        public void SetTexture(string n, Texture t) => Set(n, t);
        public void SetTexture(int id, Texture t) => Set(id, t);
        public void SetBuffer(int id, GraphicsBuffer b) => Set(id, b);
        public void SetBuffer(string n, GraphicsBuffer b) => Set(n, b);
        /// <summary>
        /// True only once a value has been set under that key, whereas Unity asks whether the
        /// shader declares the property.
        /// </summary>
        public bool HasProperty(string n) => values.ContainsKey(n);
        public bool HasProperty(int id) => values.ContainsKey(id.ToString());
        public void EnableKeyword(string k) { }
        public void DisableKeyword(string k) { }
    }
    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new();
        public void SetColor(string n, Color c) => values[n] = c;
        public void SetColor(int id, Color c) => values[id.ToString()] = c;
        public void SetFloat(string n, float v) => values[n] = v;
        public void SetFloat(int id, float v) => values[id.ToString()] = v;
        public void SetVector(int id, Vector4 v) => values[id.ToString()] = v;
        public void SetBuffer(int id, GraphicsBuffer b) => values[id.ToString()] = b;
        public void Clear() => values.Clear();
    }
    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public Vector4[] tangents { get; set; } = Array.Empty<Vector4>();
        public Bounds bounds { get; set; }
        public int vertexCount => vertices.Length;
        public int subMeshCount { get; set; } = 1;
        public Rendering.IndexFormat indexFormat { get; set; }
        public void RecalculateNormals() { }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void Clear() { vertices = Array.Empty<Vector3>(); triangles = Array.Empty<int>(); uv = Array.Empty<Vector2>(); }
        public uint GetIndexCount(int submesh) => (uint)triangles.Length;
        public uint GetIndexStart(int submesh) => 0;
        public uint GetBaseVertex(int submesh) => 0;
        /// <summary>
        /// Only positions and triangle indices are merged: uv, normals and tangents stay as before,
        /// and sub-meshes always become one, whereas Unity combines every channel.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>(); var tris = new List<int>();
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                int start = verts.Count;
                foreach (var v in c.mesh.vertices) verts.Add(useMatrices ? c.transform.MultiplyPoint3x4(v) : v);
                foreach (var t in c.mesh.triangles) tris.Add(start + t);
            }
            vertices = verts.ToArray(); triangles = tris.ToArray();
        }
    }
    public struct CombineInstance { public Mesh mesh { get; set; } public Matrix4x4 transform { get; set; } public int subMeshIndex { get; set; } }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Returns the shared object itself, whereas Unity's material getter first gives the
        /// renderer its own copy.
        /// </summary>
        public Material material { get => mats.Length > 0 ? mats[0] : null; set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; } }
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get => mats; set => mats = value ?? new Material[0]; }
        public Material[] sharedMaterials { get => mats; set => mats = value ?? new Material[0]; }
        /// <summary>
        /// A box at the transform's position sized by its scale, not the world bounds of the drawn
        /// mesh as in Unity.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        /// <summary>
        /// Follows enabled alone, whereas in Unity it is true only while some camera sees the
        /// renderer.
        /// </summary>
        public bool isVisible => enabled;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;
        public void SetPropertyBlock(MaterialPropertyBlock block) { }
        public void GetPropertyBlock(MaterialPropertyBlock block) { }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
    }
    public class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get => mesh; set => mesh = value; } }
    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public void SetPosition(int index, Vector3 p) => points[index] = p;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] p) { points = (Vector3[])p.Clone(); }
    }
    public class ParticleSystemRenderer : Renderer { public Material trailMaterial { get; set; } }
    public class TrailRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public void Clear() { }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public class Camera : Behaviour
    {
        public static Camera main => FindAnyObjectByType<Camera>(FindObjectsInactive.Exclude) is Camera c && c.CompareTag("MainCamera") ? c : Array.Find(FindObjectsByType<Camera>(FindObjectsSortMode.None), x => x.CompareTag("MainCamera"));
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get; set; } = 16f / 9f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public RenderTexture targetTexture { get; set; }
        public float depth { get; set; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(new Vector3(pos.x / Screen.width, pos.y / Screen.height, 0));
        public Ray ViewportPointToRay(Vector3 pos)
        {
            // Always a perspective ray from the camera's position, whereas Unity starts the ray on
            // the near plane and gives parallel rays for an orthographic camera.
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var dir = new Vector3((pos.x * 2 - 1) * h * aspect, (pos.y * 2 - 1) * h, 1);
            return new Ray(transform.position, transform.rotation * dir);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = transform.InverseTransformPoint(p);
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (Mathf.Abs(local.z) < 1e-5f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (local.z * h * aspect) * 0.5f + 0.5f, local.y / (local.z * h) * 0.5f + 0.5f, local.z);
        }
        /// <summary>
        /// Here z is the distance along the ray, whereas in Unity it is depth along the camera's
        /// forward axis, so off-centre points land elsewhere.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportPointToRay(new Vector3(p.x / Screen.width, p.y / Screen.height, 0)).GetPoint(p.z);
        public void Render() { }
    }

    public enum LightType { Spot, Directional, Point, Area }
    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightType type { get; set; } = LightType.Point;
        public LightShadows shadows { get; set; }
    }
    public enum LightShadows { None, Hard, Soft }
    public class LightProbes : Object
    {
        public Rendering.SphericalHarmonicsL2[] bakedProbes { get; set; } = new Rendering.SphericalHarmonicsL2[0];
        public Vector3[] positions { get; set; } = new Vector3[0];
        public int count => positions.Length;
    }
    public static class LightmapSettings { public static LightProbes lightProbes { get; set; } = new LightProbes(); }
    public class ReflectionProbe : Behaviour { }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isStopped => !isPlaying;
        public int particleCount => 0;
        public void Play(bool withChildren = true) => isPlaying = true;
        public void Stop(bool withChildren = true) => isPlaying = false;
        public void Stop(bool withChildren, ParticleSystemStopBehavior behavior) => isPlaying = false;
        public void Pause(bool withChildren = true) => isPlaying = false;
        public void Clear(bool withChildren = true) { }
        public void Emit(int count) { }
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule();
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            /// <summary>
            /// Kept in this module copy rather than on the system, so a loop value set through main
            /// is lost, whereas Unity stores it.
            /// </summary>
            public bool loop { get; set; }
        }
        public struct EmissionModule { public bool enabled { get; set; } }
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color c) { color = c; }
            public static implicit operator MinMaxGradient(Color c) => new MinMaxGradient(c);
        }
        MinMaxGradient startColor; float duration = 5f;
    }
    public struct ParticleCollisionEvent { public Vector3 intersection; public Vector3 normal; public Vector3 velocity; public Component colliderComponent; }
    public static class ParticlePhysicsExtensions
    {
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> events) { events.Clear(); return 0; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawRay(Vector3 a, Vector3 d) { }
        public static void DrawSphere(Vector3 c, float r) { }
        public static void DrawWireSphere(Vector3 c, float r) { }
        public static void DrawCube(Vector3 c, Vector3 s) { }
        public static void DrawWireCube(Vector3 c, Vector3 s) { }
    }
}
