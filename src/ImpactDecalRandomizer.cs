using UnityEngine;
using UnityEngine.Rendering.Universal;
using Online.Shared.Game;

/// <summary>
/// Attach to a prefab that has a DecalProjector at root.
/// Randomizes:
/// - a random texture from Textures (sets material's _BaseTex)
/// - random spin around projection axis (forward by default)
/// - random scale of Width/Height
/// Works with Renderer > Material > _DrawOrder
/// </summary>
public class ImpactDecalRandomizer : MonoBehaviour
{
    [Header("Random textures (BaseTex)")]
    [SerializeField] Texture2D[] textures;
    [SerializeField] string mainTexProperty = "_BaseTex";

    [Header("Random spin around projection axis")]
    [SerializeField] bool spinAroundAxis = true;
    [SerializeField] Vector2 angleRange = new Vector2(0f, 360f);

    [Header("Material instancing")]
    [SerializeField] bool makeMaterialInstance = true;

    [Header("Scale Width/Height")]
    [SerializeField] float minScale = 0.8f;
    [SerializeField] float maxScale = 1.2f;

    [Header("DecalLifeTime")]
    [SerializeField] float decalLifeTime = 20f;

    public Transform playerOwner;
    private static int _decalSpawnCounter = 0;

    void Awake()
    {
        if (!TryGetComponent(out DecalProjector projector))
            return;

        // instance material so changes do not modify shared asset
        if (makeMaterialInstance)
            projector.material = new Material(projector.material);

        var mat = projector.material;
        if (mat == null)
            return;
        // _DrawOrder takes the shared spawn count, which then goes up by one, so each decal gets a
        // higher value than those spawned before it.
        projector.material.SetFloat("_DrawOrder", DecalManager.DecalSpawnCounter); 
        DecalManager.DecalSpawnCounter++;

        // add self to manager, this is just an optimization idea for a final better version
        if (DecalManager.Instance != null)
            DecalManager.Instance.RegisterDecal(gameObject);

        // 1) random texture for BaseTex (or any property name you set above)
        if (textures != null && textures.Length > 0 && mat.HasProperty(mainTexProperty))
        {
            // The integer Range excludes its max, so idx always lies within textures.
            int idx = Random.Range(0, textures.Length);
            mat.SetTexture(mainTexProperty, textures[idx]);
        }

        // 2) random scale, keep proportions if you want: multiply around one value
        float s = Random.Range(minScale, maxScale);
        // Width and height share one factor so the decal keeps its proportions. Depth stays as
        // authored. For example, s = 1.1 turns a 1x2 decal into 1.1x2.2.
        projector.size = new Vector3(projector.size.x * s, projector.size.y * s, projector.size.z);  // width, height, depth

        // 3) random spin around decal projection axis (forward)
        if (spinAroundAxis)
        {
            float spin = Random.Range(angleRange.x, angleRange.y);
            // Multiplying applies the spin in local space, around the projector's own forward
            // axis, on top of the rotation it was spawned with.
            transform.localRotation *= Quaternion.AngleAxis(spin, Vector3.forward);
        }
        // The decal removes itself after decalLifeTime seconds, 20 by default.
        Destroy(gameObject, decalLifeTime);
    }

    /// <summary>
    /// This runs every physics step while a player overlaps the decal. The owner gets OWN and
    /// anyone else gets ENNEMY.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            other.gameObject.TryGetComponent(out Player_Movement player_Movement);
            if (player_Movement)
                player_Movement.OnPaint(other.transform == playerOwner ? Player_Movement.paintState.OWN : Player_Movement.paintState.ENNEMY);
        }
    }

    /// <summary>
    /// Leaving resets the state to NONE. A decal the player still overlaps sets it again on its
    /// next stay callback.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            other.gameObject.TryGetComponent(out Player_Movement player_Movement);
            if (player_Movement)
                player_Movement.OnPaint(Player_Movement.paintState.NONE);
        }
    }

    void OnDestroy()
    {
        _decalSpawnCounter = Mathf.Max(0, _decalSpawnCounter - 1);
        // The material copy made in Awake goes with the decal.
        if (makeMaterialInstance && TryGetComponent(out DecalProjector projector))
            Destroy(projector.material);
    }
}
