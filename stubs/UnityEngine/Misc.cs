// Stand-in for the Unity engine (UnityEngine): joints, canvas, immediate-mode GUI and GPU types, plain (nothing drawn or simulated).
using System;

namespace UnityEngine
{
    public struct JointSpring { public float spring, damper, targetPosition; }
    public struct JointLimits { public float min, max, bounciness; }
    public struct JointMotor { public float targetVelocity, force; public bool freeSpin; }
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public float breakForce { get; set; } = float.PositiveInfinity;
    }
    public class HingeJoint : Joint
    {
        /// <summary>
        /// In this stub both values are fixed at 0. In Unity, a hinge reports its current angular
        /// velocity and angle from the physics simulation.
        /// </summary>
        public float velocity => 0f;
        public float angle => 0f;
        public bool useSpring { get; set; }
        public bool useLimits { get; set; }
        public bool useMotor { get; set; }
        public JointSpring spring { get; set; }
        public JointLimits limits { get; set; }
        public JointMotor motor { get; set; }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour { public RenderMode renderMode { get; set; } public int sortingOrder { get; set; } public Camera worldCamera { get; set; } public float scaleFactor { get; set; } = 1f; }
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Only font size, font style, alignment and rich text are copied here, so wordWrap,
        /// normal, padding and margin keep their fresh defaults. Unity's copy constructor copies
        /// every setting of the given style.
        /// </summary>
        public GUIStyle(GUIStyle other) { if (other != null) { fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment; richText = other.richText; } }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
    }
    public class GUIStyleState { public Color textColor { get; set; } public Texture2D background { get; set; } }
    public class RectOffset { public int left, right, top, bottom; public RectOffset() { } public RectOffset(int l, int r, int t, int b) { left = l; right = r; top = t; bottom = b; } }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public class GUISkin { public GUIStyle box { get; } = new GUIStyle(); public GUIStyle label { get; } = new GUIStyle(); public GUIStyle button { get; } = new GUIStyle(); }
    public class GUILayoutOption { }
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();
        public static void Box(Rect r, string text) { }
        public static void Box(Rect r, string text, GUIStyle style) { }
        public static void Label(Rect r, string text) { }
        public static void Label(Rect r, string text, GUIStyle style) { }
        /// <summary>
        /// In this stub it returns false on every call, so code guarded by a button never runs. In
        /// Unity, it returns true on the frame the button is clicked.
        /// </summary>
        public static bool Button(Rect r, string text) => false;
        public static void DrawTexture(Rect r, Texture t) { }
    }
    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] o) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] o) { }
        public static bool Button(string text, params GUILayoutOption[] o) => false;
        public static void Space(float pixels) { }
        public static GUILayoutOption Width(float w) => new GUILayoutOption();
        public static GUILayoutOption Height(float h) => new GUILayoutOption();
        public static void BeginHorizontal(params GUILayoutOption[] o) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] o) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect r) { }
        public static void BeginArea(Rect r, GUIStyle style) { }
        public static void EndArea() { }
        /// <summary>
        /// The given position comes back unchanged here. Unity returns the position as moved by the
        /// user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 pos, params GUILayoutOption[] o) => pos;
        public static void EndScrollView() { }
    }

    public class ComputeShader : Object
    {
        public int FindKernel(string name) => 0;
        public void SetBuffer(int kernel, string name, GraphicsBuffer buffer) { }
        public void SetBuffer(int kernel, int id, GraphicsBuffer buffer) { }
        public void SetTexture(int kernel, string name, Texture t) { }
        public void SetTexture(int kernel, int id, Texture t) { }
        public void SetFloat(string name, float v) { }
        public void SetFloat(int id, float v) { }
        public void SetInt(string name, int v) { }
        public void SetInt(int id, int v) { }
        public void SetVector(string name, Vector4 v) { }
        public void SetVector(int id, Vector4 v) { }
        public void SetMatrix(string name, Matrix4x4 m) { }
        public void SetMatrix(int id, Matrix4x4 m) { }
        /// <summary>
        /// This stub always reports 8, 8, 1. Unity returns the thread-group size that the given
        /// kernel declares.
        /// </summary>
        public void GetKernelThreadGroupSizes(int kernel, out uint x, out uint y, out uint z) { x = 8; y = 8; z = 1; }
        public void Dispatch(int kernel, int x, int y, int z) { }
    }
    public class GraphicsBuffer : IDisposable
    {
        [Flags] public enum Target { Vertex = 1, Index = 2, CopySource = 4, CopyDestination = 8, Structured = 16, Raw = 32, Append = 64, Counter = 128, IndirectArguments = 256, Constant = 512 }
        public struct IndirectDrawIndexedArgs { public uint indexCountPerInstance, instanceCount, startIndex, baseVertexIndex, startInstance; public const int size = 20; }
        public int count { get; }
        public int stride { get; }
        public GraphicsBuffer(Target target, int count, int stride) { this.count = count; this.stride = stride; }
        public void SetData(Array data) { }
        public void GetData(Array data) { }
        public void SetCounterValue(uint v) { }
        bool released;
        public void Release() { released = true; }
        /// <summary>
        /// Dispose does nothing here, so IsValid stays true afterwards. In Unity, disposing a
        /// buffer releases it.
        /// </summary>
        public void Dispose() { }
        public bool IsValid() => !released;
    }
    public struct RenderParams
    {
        public Material material { get; set; }
        public Bounds worldBounds { get; set; }
        public MaterialPropertyBlock matProps { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public RenderParams(Material mat) { material = mat; worldBounds = default; matProps = null; shadowCastingMode = default; receiveShadows = false; }
    }
    public static class Graphics
    {
        public static void ExecuteCommandBuffer(Rendering.CommandBuffer buffer) { }
        public static void RenderMeshIndirect(in RenderParams rparams, Mesh mesh, GraphicsBuffer commandBuffer, int commandCount = 1, int startCommand = 0) { }
        public static void Blit(Texture source, RenderTexture dest) { }
    }
}
