/*
 * Plays a team-colored death explosion. Explode clones this object at a position and flags only
 * the clone, so the object it is called on serves as a template. Each frame the clone grows a
 * shader radius. Once the radius passes 10 it spawns a ground decal and starts the particles, and
 * it destroys itself at the maximum radius. OnColorUpdated stores the team color for later decals
 * and pushes it into the renderer, particle and trail property blocks.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class Dying_Explosion_Effect : TeamColorObserver
{
    [SerializeField] private Renderer entityRenderer;
    [SerializeField] private ParticleSystem particle;
    [SerializeField] private GameObject decalPrefab;
    [SerializeField] private float exploMaxRadius = 15f;

    private float exploRadius;

    private bool explode = false;
    private bool particleDone = false;

    [ContextMenu("Explode")]
    public void Explode(Vector3 _pos)
    {
        var instance = Instantiate(gameObject, _pos, Quaternion.identity);
        var explo = instance.GetComponent<Dying_Explosion_Effect>();
        explo.explode = true;
        // Starting at -2 and growing 20 units per second, the radius reaches 10 after 0.6 s and
        // the default maximum of 15 after 0.85 s.
        explo.exploRadius = -2;
        // The sound is attached to the template object, not to the clone.
        AudioManager.instance?.PlaySound("Explosion", gameObject, false);
    }

    private void Update()
    {
        if (explode == false) {
            return;
        }

        if (exploRadius < exploMaxRadius)
        {
            exploRadius += Time.deltaTime * 20f;
            // Renderer.material gives this renderer its own material instance, so the radius only
            // shows on this clone.
            entityRenderer.material.SetFloat("_ExplosionRadius", exploRadius);
        }

        // particleDone limits the decal and particle burst to a single trigger per clone. The
        // threshold 10 is fixed and does not follow exploMaxRadius.
        if (particleDone == false && exploRadius >= 10)
        {
            SpawnDecal();
            particleDone = true;
            particle.Play();
        }

        // The radius is never reset, so each clone runs exactly one explosion before it is
        // removed.
        if (exploRadius >= exploMaxRadius)
        {
            Destroy(gameObject);
        }
    }

    private void SpawnDecal()
    {
        if (decalPrefab == null) { 
            return; 
        }

        // The projector faces straight down onto whatever lies below the explosion point.
        var rot = Quaternion.LookRotation(Vector3.down);
        var planarOffset = transform.position + Vector3.right * 0.01f;
        var go = Instantiate(decalPrefab, planarOffset, rot);

        if (go.TryGetComponent<DecalProjector>(out var dp))
        {
            // The footprint is fixed at 10 by 10 units, and the prefab's projection depth is kept.
            float targetSize = 10f;
            dp.size = new Vector3(targetSize, targetSize, dp.size.z);

            if (dp.material != null && dp.material.HasProperty("_BaseColor")) {
                // Uses the last team color stored by OnColorUpdated.
                dp.material.SetColor("_BaseColor", colorTeam);
            }
        }
    }

    protected override void OnColorUpdated(Color newColor)
    {
        colorTeam = newColor;
        ApplyColorToRenderer(newColor);
    }

    private void ApplyColorToRenderer(Color col)
    { 
        // One block is reused for every target. GetPropertyBlock refills it from each renderer
        // first, so values don't carry over from the previous renderer.
        var mpb = new MaterialPropertyBlock();
        
        if (entityRenderer != null)
        {
            entityRenderer.GetPropertyBlock(mpb);
            mpb.SetColor("_Color", col);
            mpb.SetColor("_PlayerColor", col);
            entityRenderer.SetPropertyBlock(mpb);
        }

        if (particle != null)
        {
            var ps = particle.GetComponent<ParticleSystemRenderer>();
            if (ps != null)
            {
                ps.GetPropertyBlock(mpb);
                mpb.SetColor("_Color", col);
                ps.SetPropertyBlock(mpb);

                if (ps.trailMaterial != null) {
                    // The trail material is tinted directly rather than through the property
                    // block.
                    ps.trailMaterial.SetColor("_Color", col);
                }
            }

            var trail = particle.GetComponentInChildren<TrailRenderer>();
            if (trail != null)
            {
                // Setting both ends to the same value gives the trail a single solid color.
                trail.startColor = col;
                trail.endColor = col;

                trail.GetPropertyBlock(mpb);
                mpb.SetColor("_Color", col);
                trail.SetPropertyBlock(mpb);
            }
        }
    }
}
