/*
 * Places a team-colored decal where this object's particles hit another object. It uses the last
 * collision event reported for that object and parents the decal to it, so the decal follows that
 * object. OnColorUpdated stores the color that each new decal receives.
 */
using System.Collections.Generic;
using UnityEngine;

public class Spawn_Decal_On_Collision : TeamColorObserver
{
    [SerializeField] private GameObject decal;
    private ParticleSystem particle;

    public List<ParticleCollisionEvent> collisionEvents;

    private void Start()
    {
        particle = GetComponent<ParticleSystem>();
        collisionEvents = new List<ParticleCollisionEvent>();
    }

    private void Update()
    {
        
    }

    private void OnParticleCollision(GameObject other)
    {
        int numCollisionEvents = particle.GetCollisionEvents(other, collisionEvents);

        if (numCollisionEvents == 0) {
            return;
        }

        // One decal is placed per callback. Earlier events in the same batch are ignored.
        ParticleCollisionEvent e = collisionEvents[numCollisionEvents - 1];
        Quaternion rot = Quaternion.LookRotation(-e.normal);

        // The decal sits 0.02 units out along the surface normal, with the projector facing into
        // the surface.
        Vector3 decalPosition = e.intersection + e.normal * 0.02f;
        GameObject go = Instantiate(decal, decalPosition, rot);
        // Passing true keeps the decal at its world placement when it is parented.
        go.transform.SetParent(other.transform, true);

        if (go.TryGetComponent<UnityEngine.Rendering.Universal.DecalProjector>(out var dp))
        {
            // The footprint is fixed at 2 by 2 units, and the prefab's projection depth is kept.
            float targetSize = 2f;
            dp.size = new Vector3(targetSize, targetSize, dp.size.z);

            if (dp.material != null && dp.material.HasProperty("_BaseColor")) {
                // Its own copy: the prefab's material is shared by every decal and is an asset.
                dp.material = new Material(dp.material);
                dp.material.SetColor("_BaseColor", colorTeam);
            }
        }
    }

    protected override void OnColorUpdated(Color newColor)
    {
        colorTeam = newColor;
    }
}
