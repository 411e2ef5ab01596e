using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Merges the listed meshes into one child object with one submesh per material slot, so the whole
/// group draws through a single renderer.
/// </summary>
public class Mesh_Combiner : MonoBehaviour
{
    [Header("Meshes Config")]
    [Tooltip("List of MeshFilters to combine. Group meshes that share the same material slots.")]
    [SerializeField] private List<MeshFilter> meshFilters;

    [Header("Configuration")]
    [Tooltip("Name used for the combined GameObject and Mesh asset.")]
    [SerializeField] private string goName;

    [Tooltip("If true, disables original MeshRenderers after combining (recommended).")]
    public bool disableOriginalRenderers = true;

    private readonly List<GameObject> combinedObjects = new();

    // ============================================================
    // PUBLIC METHODS
    // ============================================================

    /// <summary>
    /// Combines meshes per material slot.
    /// Each meshFilter in the list should have the same number of material slots,
    /// and each slot index matches the same material across all meshes.
    /// </summary>
    public void CombineRoom()
    {
        // Clearing first stops repeated calls from stacking combined children, and it re-enables
        // the originals before they are read again.
        ClearCombined();

        // --------------------------------------------------------
        // STEP 1 — Read all MeshRenderers
        // --------------------------------------------------------
        List<MeshRenderer> renderers = new();
        foreach (MeshFilter mf in meshFilters)
        {
            MeshRenderer mr = mf != null ? mf.GetComponent<MeshRenderer>() : null;
            // Every filter adds an entry, null when it has no renderer, so renderers[i] always
            // matches meshFilters[i] in step 2.
            renderers.Add(mr != null ? mr : null);
        }

        // Only an empty meshFilters list reaches this, since every filter adds an entry.
        if (renderers.Count == 0)
        {
            Debug.LogWarning("[MeshCombiner] No MeshRenderer found on " + gameObject.name);
            return;
        }

        if (disableOriginalRenderers)
            foreach (MeshRenderer r in renderers)
                if (r != null) r.enabled = false;

        // Find the maximum slot count across all meshes
        int maxSlots = 0;
        // Meshes with fewer submeshes than maxSlots are skipped for the higher slots.
        foreach (MeshFilter mf in meshFilters)
        {
            Mesh m = GetValidMesh(mf);
            if (m != null) maxSlots = Mathf.Max(maxSlots, m.subMeshCount);
        }

        // This happens when every filter has a null mesh or a mesh with no vertices.
        if (maxSlots == 0)
        {
            Debug.LogWarning("[MeshCombiner] No valid meshes found on " + gameObject.name);
            return;
        }

        // --------------------------------------------------------
        // STEP 2 — GENERATE MESHES SLOT BY SLOT
        // --------------------------------------------------------
        List<CombineInstance> finalCombines = new List<CombineInstance>();
        List<Material> finalMaterials = new List<Material>();
        List<Mesh> intermediateMeshes = new List<Mesh>();

        // Each slot becomes one merged mesh. For example, meshes with 2, 2 and 1 slots give slot 0
        // from three parts and slot 1 from two.
        for (int slot = 0; slot < maxSlots; slot++)
        {
            List<CombineInstance> slotParts = new List<CombineInstance>();
            Material slotMaterial = null;

            for (int i = 0; i < meshFilters.Count; i++)
            {
                MeshFilter mf = meshFilters[i];
                MeshRenderer mr = renderers[i];
                Mesh sharedMesh = GetValidMesh(mf);

                // Skip invalid meshes or meshes without this slot
                if (sharedMesh == null || slot >= sharedMesh.subMeshCount) continue;

                // The matrix maps each part into this object's local space. The combined child has
                // an identity local transform, so it lands where the originals were.
                CombineInstance ci = new CombineInstance
                {
                    mesh = sharedMesh,
                    subMeshIndex = slot,
                    // World -> helper local space -> back to local
                    transform = transform.worldToLocalMatrix * mf.transform.localToWorldMatrix
                };
                slotParts.Add(ci);

                // Grab the material from the original renderer
                if (slotMaterial == null && mr != null && mr.sharedMaterials.Length > slot)
                    slotMaterial = mr.sharedMaterials[slot];
            }

            // A slot with no parts adds no mesh and no material, so finalMaterials[n] still
            // belongs to submesh n.
            if (slotParts.Count == 0) continue;

            // 32-bit indices so large slot meshes fit
            Mesh slotMesh = new Mesh
            {
                name = $"Temp_Slot{slot}_{goName}",
                indexFormat = UnityEngine.Rendering.IndexFormat.UInt32
            };
            // With mergeSubMeshes and useMatrices both true, all parts collapse into a single
            // submesh with their matrices applied.
            slotMesh.CombineMeshes(slotParts.ToArray(), true, true);
            // Kept so these meshes can be destroyed after the final combine has read them.
            intermediateMeshes.Add(slotMesh);

            // Add the combined slot mesh as a single submesh for the final combine
            CombineInstance finalCi = new CombineInstance
            {
                mesh = slotMesh,
                subMeshIndex = 0,
                transform = Matrix4x4.identity // Already in local space
            };
            // The mesh and its material are added in the same pass so their indices stay paired.
            finalCombines.Add(finalCi);
            finalMaterials.Add(slotMaterial);
        }

        // --------------------------------------------------------
        // STEP 3 — FINAL COMBINE (mesh parts -> one mesh with N submeshes)
        // --------------------------------------------------------
        Mesh finalMesh = new Mesh
        {
            name = "Combined_" + goName,
            indexFormat = UnityEngine.Rendering.IndexFormat.UInt32
        };
        // With mergeSubMeshes false, each slot mesh stays its own submesh, in slot order. Matrices
        // are ignored because the parts are already local.
        finalMesh.CombineMeshes(finalCombines.ToArray(), false, false);
        finalMesh.RecalculateBounds();
        // This replaces the source normals with ones computed from the merged triangles.
        finalMesh.RecalculateNormals();

        // Clear intermediate combined slot meshes (no longer needed)
        foreach (var m in intermediateMeshes)
            DestroyImmediate(m);

        // --------------------------------------------------------
        // STEP 4 — CREATE CLEAN GAMEOBJECT
        // --------------------------------------------------------
        GameObject go = new GameObject("_Combined_" + goName);
        // With worldPositionStays false and a zero local transform, the child shares this object's
        // space, which the step 2 matrices assume.
        go.transform.SetParent(transform, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;

        MeshFilter finalMeshFilter = go.AddComponent<MeshFilter>();
        finalMeshFilter.sharedMesh = finalMesh;

        MeshRenderer finalRenderer = go.AddComponent<MeshRenderer>();
        finalRenderer.sharedMaterials = finalMaterials.ToArray();

        // Tracked so SetVisibility and ClearCombined can reach it.
        combinedObjects.Add(go);
    }

    /// <summary>Toggle visibility of all combined objects (for room enter/exit).</summary>
    public void SetVisibility(bool visible)
    {
        foreach (var go in combinedObjects)
            if (go != null) go.SetActive(visible);
    }

    /// <summary>Destroys all combined objects and restores original renderers.</summary>
    public void ClearCombined()
    {
        foreach (var go in combinedObjects)
            if (go != null) DestroyImmediate(go);
        combinedObjects.Clear();

        // Renderers are re-enabled only while the flag is set, mirroring the disabling in
        // CombineRoom.
        if (disableOriginalRenderers)
        {
            // Re-enable original renderers
            List<MeshRenderer> renderers = new();
            foreach (MeshFilter mf in meshFilters)
            {
                MeshRenderer mr = mf != null ? mf.GetComponent<MeshRenderer>() : null;
                renderers.Add(mr != null ? mr : null);
            }

            foreach (var r in renderers)
                if (r != null) r.enabled = true;
        }
    }

    /// <summary>
    /// True once a CombineRoom call has got past both early returns.
    /// </summary>
    public bool IsCombined => combinedObjects.Count > 0;

    // ============================================================
    // HELPERS
    // ============================================================

    private Mesh GetValidMesh(MeshFilter mf)
    {
        if (mf == null) return null;
        if (mf.sharedMesh != null && mf.sharedMesh.vertexCount > 0) return mf.sharedMesh;
        // Reading mf.mesh makes Unity create a mesh instance owned by this filter.
        if (mf.mesh != null && mf.mesh.vertexCount > 0) return mf.mesh;
        return null;
    }
}
