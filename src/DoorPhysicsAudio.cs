using UnityEngine;

[RequireComponent(typeof(HingeJoint))]
[RequireComponent(typeof(Rigidbody))]
public class DoorPhysicsAudio : MonoBehaviour
{
    private HingeJoint hinge;
    private Rigidbody rb;

    [Header("Grincement (Mouvement)")]
    public AudioSource creakSource;
    /// <summary>
    /// Hinge speeds are in degrees per second.
    /// </summary>
    public float creakVelocityThreshold = 5f; // À quelle vitesse (°/s) le grincement commence
    public float maxVolumeVelocity = 150f;    // Vitesse à laquelle le grincement atteint 100%
    [Range(1f, 20f)] public float fadeOutSpeed = 5f; // Vitesse d'arrêt
    [Range(1f, 20f)] public float fadeInSpeed = 10f;  // Vitesse de démarrage

    [Header("Claquement (Impacts)")]
    public AudioSource impactSource;
    public AudioClip slamSound;
    public float slamVelocityThreshold = 30f; // Chute de vitesse brutale pour déclencher le bang

    private float previousVelocity = 0f;

    void Start()
    {
        hinge = GetComponent<HingeJoint>();
        rb = GetComponent<Rigidbody>();

        // Démarrage silencieux
        if (creakSource != null)
        {
            creakSource.loop = true;
            creakSource.volume = 0f;
            // Looping keeps the creak going while the door moves; volume starts at 0 so the first
            // Play fades in.
            creakSource.Stop();
        }
    }

    void Update()
    {
        HandleCreakSound();
    }

    private void HandleCreakSound()
    {
        if (creakSource == null) return;

        // The absolute value makes the opening and closing directions sound the same.
        float currentVelocity = Mathf.Abs(hinge.velocity);
        // Above the threshold the volume is linear. With the defaults 5 and 150, a speed of
        // 77.5°/s gives 0.5, and anything above 150 gives 1.
        float targetVolume = 0f;

        // Si la vitesse dépasse le seuil minimum, on prépare le son
        if (currentVelocity > creakVelocityThreshold)
        {
            // Calcule un volume basé sur la vitesse (entre le seuil et la vitesse max)
            targetVolume = Mathf.InverseLerp(creakVelocityThreshold, maxVolumeVelocity, currentVelocity);

            // Démarre le son s'il est à l'arrêt et que la porte bouge
            if (!creakSource.isPlaying)
            {
                creakSource.Play();
            }
        }

        // Détermine si on doit accélérer le silence ou accélérer le volume
        float speedToUse = targetVolume > creakSource.volume ? fadeInSpeed : fadeOutSpeed;

        // Applique le volume de façon PROGRESSIVE (Lerp)
        creakSource.volume = Mathf.Lerp(creakSource.volume, targetVolume, Time.deltaTime * speedToUse);

        // Arrête complètement la boucle quand le volume est retombé à 0 et que la porte est immobile
        if (creakSource.volume <= 0f && targetVolume <= 0f && creakSource.isPlaying)
        {
            // Stops only once the volume has fully reached zero, so the fade-out ends before the
            // loop halts.
            creakSource.Stop();
        }
    }

    void FixedUpdate()
    {
        // On détecte les impacts à haute fréquence physique
        HandleSlamByVelocityDrop();
    }

    private void HandleSlamByVelocityDrop()
    {
        // Runs in FixedUpdate, so the drop is measured between physics steps.
        float currentVelocity = Mathf.Abs(hinge.velocity);
        // Positive when the door slowed down since the last step.
        float velocityDrop = previousVelocity - currentVelocity;

        // Si la vitesse chute brutalement ET que la porte était bien lancée
        if (velocityDrop > slamVelocityThreshold && currentVelocity < creakVelocityThreshold)
        {
            // A slam needs a drop of more than 30°/s in one step and an end speed below the creak
            // threshold. For example, going from 120 to 2 gives a drop of 118 and a volume of 118
            // / 150 ≈ 0.79.
            if (impactSource != null && slamSound != null)
            {
                // Calcule une légère variation de volume pour le claquement
                float volume = Mathf.Clamp01(velocityDrop / maxVolumeVelocity);
                impactSource.PlayOneShot(slamSound, volume);
            }
        }

        previousVelocity = currentVelocity;
    }

    // Sécurité supplémentaire si la porte percute un mur physique
    void OnCollisionEnter(Collision collision)
    {
        // Relative speed in m/s: contacts above 1.5 play, and the volume reaches 1 at 10. This can
        // fire in the same step as the velocity-drop slam.
        float impactForce = collision.relativeVelocity.magnitude;
        if (impactForce > 1.5f && impactSource != null && slamSound != null)
        {
            impactSource.PlayOneShot(slamSound, Mathf.Clamp01(impactForce / 10f));
        }
    }
}
