/*
 * Offsets the weapon opposite to the Look input, smoothed and capped, to give a sway lag behind
 * camera motion.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Weapon_Sway : MonoBehaviour
{
    [Range(0, 1)]
    [SerializeField] private float swayAmount = 0.04f;
    [Range(0, 10)]
    [SerializeField] private float swaySmooth = 10f;
    [Range(0, 1)]
    [SerializeField] private float maxSway = 0.08f;

    [Header("Gamepad")]
    [Range(0, 2.5f)]
    [SerializeField] private float gamepadSensitivity = 2.5f;

    private Vector3 startPos;
    private Vector2 currentSway;
    private Vector2 swayVelocity;
    /// <summary>
    /// Look is read from the global Input System actions, so this sways with whatever device drives
    /// that action.
    /// </summary>
    private InputAction lookAction;

    void Start()
    {
        startPos = transform.localPosition;

        lookAction = InputSystem.actions.FindAction("Look");

    }

    void Update()
    {
        Vector2 lookInput = lookAction.ReadValue<Vector2>();


        // Si c'est une manette on applique la sens verté
        if (Gamepad.current != null)
        {
            // This scaling applies whenever any gamepad is connected, whichever device produced
            // the look value.
            lookInput *= gamepadSensitivity;
            // Multiplying by deltaTime times 60 gives a factor of 1 at 60 fps and makes the sway
            // frame-rate relative.
            lookInput *= Time.deltaTime * 60f; //Scale 1
        }

        // Capping the look input at 15 limits the target offset to 15 × 0.04 = 0.6 with the
        // default amount.
        lookInput = Vector2.ClampMagnitude(lookInput, 15f);

        // Calcul de l'offset
        Vector2 targetSway = new Vector2(-lookInput.x * swayAmount, -lookInput.y * swayAmount);
        // A smooth time of 1/swaySmooth, 0.1 s by default, sets how quickly the offset follows the
        // target.
        currentSway = Vector2.SmoothDamp(currentSway, targetSway, ref swayVelocity, 1f / swaySmooth);
        // Example: a target of 0.6 is still capped to maxSway 0.08, so large flicks saturate here.
        currentSway = Vector2.ClampMagnitude(currentSway, maxSway);

        // Application
        transform.localPosition = startPos + new Vector3(currentSway.x, currentSway.y, 0);
    }
}
