/*
 * Draws a field of grass in one indirect instanced call. Start copies the assigned material,
 * builds a single upright quad and fills a structured buffer with a random position, rotation and
 * scale per instance over a sizeX by sizeZ area, plus an indirect-arguments buffer. Each frame
 * Update passes the object's transform to the material and renders every instance inside bounds
 * derived from the area. The shader reads per-instance data from _GrassBuffer. The buffers are
 * released on disable and rebuilt on re-enable.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class GrassRenderer : MonoBehaviour
{
    public float density = 10f; // Herbes par m²
    public float sizeX = 100;
    public float sizeZ = 100;
    private Mesh grassMesh;
    public Material grassMaterial;
    private int instanceCount;
    private GraphicsBuffer instanceBuffer;
    private GraphicsBuffer argsBuffer;

    private void Start()
    {
        // The copy keeps SetBuffer and SetMatrix from changing the shared material asset.
        grassMaterial = new Material(grassMaterial);
        grassMesh = CreateGrassQuad();

        // With the defaults, 100 × 100 × 10 gives 100000 instances, and the cast drops any
        // fraction.
        instanceCount = (int)(sizeX * sizeZ * density);

        CreateBuffers();
    }

    void CreateBuffers()
    {
        GrassData[] data = new GrassData[instanceCount];

        for (int i = 0; i < instanceCount; i++)
        {
            data[i] = new GrassData
            {
                position = new Vector3(
                    UnityEngine.Random.Range(-sizeX / 2f, sizeX / 2f),
                    0,
                    UnityEngine.Random.Range(-sizeZ / 2f, sizeZ / 2f)
                ),
                rotation = UnityEngine.Random.Range(0f, Mathf.PI * 2f),
                scale = UnityEngine.Random.Range(0.8f, 1.3f)
            };
        }

        // The stride is GrassData's marshaled size, 20 bytes (three position floats plus rotation
        // and scale), so the shader's struct must use the same fields in the same order.
        instanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, instanceCount, Marshal.SizeOf(typeof(GrassData)));
        instanceBuffer.SetData(data);

        // Args pour IndirectArguments
        uint[] args = new uint[5] { 0, 0, 0, 0, 0 };
        // The five values follow the indexed indirect draw layout: indices per instance, instance
        // count, start index, base vertex and start instance.
        args[0] = grassMesh.GetIndexCount(0);
        args[1] = (uint)instanceCount;
        args[2] = grassMesh.GetIndexStart(0);
        args[3] = grassMesh.GetBaseVertex(0);
        args[4] = 0;

        argsBuffer = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1, args.Length * sizeof(uint));
        argsBuffer.SetData(args);

        grassMaterial.SetBuffer("_GrassBuffer", instanceBuffer);
    }

    void Update()
    {
        if (argsBuffer == null || instanceBuffer == null)
            return;

        grassMaterial.SetMatrix("_GrassObjectToWorld", transform.localToWorldMatrix);

        // Calcul dynamique du bounds
        RenderParams rp = new RenderParams(grassMaterial);
        // The culling bounds are a square of the larger side, 10 units tall, scaled by the world
        // scale and centred on the position. With 100 by 100 and unit scale they measure 100 × 10
        // × 100.
        float maxDim = Mathf.Max(sizeX, sizeZ);
        Vector3 worldSize = Vector3.Scale(new Vector3(maxDim, 10, maxDim), transform.lossyScale);
        rp.worldBounds = new Bounds(transform.position, worldSize);

        // Rendu indirect
        Graphics.RenderMeshIndirect(ref rp, grassMesh, argsBuffer);
    }

    // Appelé quand l'objet est désactivé ou détruit
    void OnDisable()
    {
        // Releasing frees the GPU memory, and OnEnable builds fresh buffers when the object comes
        // back.
        instanceBuffer?.Release();
        argsBuffer?.Release();
    }

    // Enabled again after OnDisable released the buffers: build them anew (Start builds the first
    // ones).
    void OnEnable()
    {
        if (grassMesh != null)
            CreateBuffers();
    }

    /// <summary>
    /// Builds a quad 1 wide and 1 tall, standing on its bottom edge at the origin in the XY plane,
    /// facing +Z, with UVs spanning 0 to 1.
    /// </summary>
    private Mesh CreateGrassQuad()
    {
        var mesh = new Mesh();

        // Création des sommets
        Vector3[] vertices = new Vector3[4] {
            new Vector3(-0.5f, 0, 0), // Bas gauche
            new Vector3(0.5f, 0, 0), // Bas droite
            new Vector3(-0.5f, 1, 0), // Haut gauche
            new Vector3(0.5f, 1, 0)  // Haut Droite
        };

        // Coordonnées de textures
        Vector2[] uvs = new Vector2[4] {
            new Vector2(0,0),
            new Vector2(1,0),
            new Vector2(0,1),
            new Vector2(1,1),
         };
        // Initialiser les triangles
        int[] triangles = new int[6] {
             // 1er triangle
             0, 2, 1,

             // 2ue triangle
             2, 3, 1,
        };
        Vector3[] normals = new Vector3[4] {Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward};
        Vector4 tangent = new Vector4(1,0,0,1); // Vecteur tangent
        Vector4[] tangents = new Vector4[4] {tangent, tangent, tangent, tangent};

        // Assignation des attributs du mesh
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        mesh.normals = normals;
        mesh.tangents = tangents;
        // Recalcule les bounds du mesh
        mesh.RecalculateBounds();

        // Retourner le mesh généré
        return mesh;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0.2f, 1f, 0f, 0.3f); // Vert transparent

        // Cube de hauteur 1, même surface que le terrain
        Gizmos.matrix = transform.localToWorldMatrix;
        // Drawn in local space, the box follows the object's position, rotation and scale and
        // covers the area where instances are placed.
        Gizmos.DrawCube(Vector3.up * 0.5f, new Vector3(sizeX, 1f, sizeZ));
    }

    /// <summary>
    /// Per-instance data copied to the GPU. Rotation is in radians from 0 to 2π, and scale ranges
    /// from 0.8 to 1.3.
    /// </summary>
    struct GrassData
    {
        public Vector3 position;
        public float rotation;
        public float scale;
    }
}
