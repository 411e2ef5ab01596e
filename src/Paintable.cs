/*
 * Gives each object its own 1024x1024 render texture, bound to the material's _PaintMap, and
 * exposes it with the renderer for painting code. Both getters return null until Start runs.
 */
using UnityEngine;

public class Paintable: MonoBehaviour
{
    private RenderTexture _mask;
    private Renderer _renderer;

    void Start()
    {
        _renderer = GetComponent<Renderer>();
        _mask = new RenderTexture(1024, 1024, 0, RenderTextureFormat.ARGB32);
        _mask.Create();
        _renderer.material.SetTexture("_PaintMap", _mask);
    }

    public RenderTexture getMask()
    {
        return _mask;
    }
    
    public Renderer getRenderer()
    {
        return _renderer;
    }
}
