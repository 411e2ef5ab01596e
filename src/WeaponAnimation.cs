using Online.Shared.Game;
using UnityEngine;

/// <summary>
/// Drives the weapon Animator from movement state. Parameter and trigger names must match the
/// Animator controller.
/// </summary>
public class WeaponAnimation : MonoBehaviour
{
    private Animator animator;

    [Header("Jump Normalization Settings")]
    [Tooltip("Vitesse Y à laquelle l'animation de montée est au maximum (ex: ta force de saut)")]
    [SerializeField] private float maxUpVelocity = 5f;
    [Tooltip("Vitesse Y à laquelle l'animation de chute est au maximum")]
    [SerializeField] private float maxDownVelocity = 5f;

    // Référence au script de mouvement pour accéder à IsSliding et Velocity
    private Player_Movement playerMovement;
    private bool wasSlidingLastFrame = false;

    // Start is called before the first frame update
    void Start()
    {
        animator = GetComponent<Animator>();
        // Searched scene-wide, not on this object, so any Player_Movement instance may be
        // returned.
        playerMovement = UnityEngine.Object.FindAnyObjectByType<Player_Movement>();

        if (animator == null)
        {
            Debug.LogError("Animator manquant sur " + gameObject.name);
        }
    }

    public void PlayMeleeAnimation(string triggerName)
    {
        if (animator != null)
        {
            animator.SetTrigger(triggerName);
        }
    }

    public void HandleAllAnimations(InputsData inputs, bool isGrounded, float currentSpeed)
    {
        if (playerMovement == null)
        {
            Debug.LogWarning("Player_Movement non trouvé sur " + gameObject.name);
            // This return skips every Animator update for the frame, including slide edge
            // tracking.
            return;
        }

        bool isSliding = playerMovement.IsSliding;
        Vector3 velocity = playerMovement.GetVelocity();

        // --- LOGIQUE DE NORMALISATION ---
        // On mappe la vélocité Y sur un range de -1 à 1 pour l'Animator
        float normalizedJumpSpeed;
        // A Y velocity of exactly 0 takes the falling branch and gives 0. With max 5, y=2.5 gives
        // 0.5 and y=-10 clamps to -1.
        if (velocity.y > 0)
        {
            normalizedJumpSpeed = Mathf.Clamp01(velocity.y / maxUpVelocity);
        }
        else
        {
            normalizedJumpSpeed = -Mathf.Clamp01(Mathf.Abs(velocity.y) / maxDownVelocity);
        }

        // Mise à jour des paramètres Float et Bool vers l'Animator
        animator.SetFloat("JumpSpeed", normalizedJumpSpeed);
        // Passed raw, not normalized like JumpSpeed.
        animator.SetFloat("VelocityX", currentSpeed);
        animator.SetBool("IsGrounded", isGrounded);

        // --- LOGIQUE DES TRIGGERS (Événements) ---
        // Note: On vérifie le changement d'état pour ne pas spammer les triggers

        if (inputs.hasJump && isGrounded)
        {
            // Only fires when the jump input arrives while grounded.
            animator.SetTrigger("Jump");
        }

        if (inputs.hasDash)
        {
            // Fires on every call where hasDash is set, with no grounded check.
            animator.SetTrigger("Dash");
        }

        // Détection du début d'un slide
        if (isSliding && !wasSlidingLastFrame)
        {
            // Fires once per edge. This relies on wasSlidingLastFrame being updated below on every
            // call.
            animator.SetTrigger("SlideStart");
        }
        // Détection de la fin d'un slide
        else if (!isSliding && wasSlidingLastFrame)
        {
            animator.SetTrigger("SlideEnd");
        }

        // Mise à jour du state boolean pour la boucle d'animation
        animator.SetBool("IsSliding", isSliding);

        // Mémorisation pour la frame suivante
        wasSlidingLastFrame = isSliding;
    }

    /// <summary>
    /// Requires Start to have found an Animator.
    /// </summary>
    public void SetShooting()
    {
        // Clearing first leaves exactly one pending Shoot trigger.
        animator.ResetTrigger("Shoot");
        animator.SetTrigger("Shoot");
    }

    public void SetAiming(bool _aim)
    {
        animator.SetBool("Aiming", _aim);
    }

    public bool IsPlayerSliding()
    {
        // False when no Player_Movement was found.
        return playerMovement != null && playerMovement.IsSliding;
    }
}
