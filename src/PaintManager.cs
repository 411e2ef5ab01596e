/*
 * Paints onto a Paintable's mask texture at a raycast hit. PaintHit loads the brush settings into
 * one shared material and draws the hit object's renderer into its mask through a command buffer
 * that runs at once; Awake must run first to create that buffer.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class PaintManager : MonoBehaviour
{
    public static PaintManager Instance;

    [SerializeField]
    private Material paintMaterial;

    private CommandBuffer _commandBuffer;

    void Awake()
    {
        Instance = this;

        _commandBuffer = new CommandBuffer();
        _commandBuffer.name = "PaintBuffer";
    }

    public void PaintHit(RaycastHit hit, float radius, float hardness, float strength, Color color)
    {
        Paintable p = hit.collider.GetComponent<Paintable>();

        if (!p)
            return;

        paintMaterial.SetVector("_PainterPosition", hit.point);
        paintMaterial.SetFloat("_Radius", radius);
        paintMaterial.SetFloat("_Hardness", hardness);
        paintMaterial.SetFloat("_Strength", strength);
        paintMaterial.SetColor("_PainterColor", color);

        // The mask is both the shader's input and the render target, so each stroke builds on
        // earlier paint.
        paintMaterial.SetTexture("_MainTex", p.getMask());

        _commandBuffer.SetRenderTarget(p.getMask());
        _commandBuffer.DrawRenderer(p.getRenderer(), paintMaterial);
        Graphics.ExecuteCommandBuffer(_commandBuffer);
        // Clearing keeps this draw from repeating on the next hit.
        _commandBuffer.Clear();
    }
}
