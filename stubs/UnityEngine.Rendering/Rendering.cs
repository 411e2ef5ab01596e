// Stand-in for the Unity engine (UnityEngine.Rendering): plain command buffers and probes; nothing is drawn.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    public class CommandBuffer
    {
        public string name { get; set; }
        public void Clear() { }
        public void SetRenderTarget(RenderTexture rt) { }
        public void DrawRenderer(Renderer renderer, Material material) { }
        public void SetComputeBufferParam(ComputeShader cs, int kernel, int id, GraphicsBuffer b) { }
        public void DispatchCompute(ComputeShader cs, int kernel, int x, int y, int z) { }
        public void Release() { }
    }
    public struct SphericalHarmonicsL2
    {
        /// <summary>
        /// Clear and the Add methods keep no coefficients here, unlike Unity, where they change the
        /// stored values.
        /// </summary>
        public void Clear() { }
        public void AddAmbientLight(Color c) { }
        public void AddDirectionalLight(Vector3 direction, Color color, float intensity) { }
    }
}
