/*
 * Moves the weapon up and down on a sine wave while the Move action has input, then eases it back
 * to its rest position once input stops.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Weapon_Bobbing : MonoBehaviour
{
    [Range(0, 1)]
    [SerializeField] private float bobAmount = 0.05f;
    [Range(0, 8)]
    [SerializeField] private float bobSpeed = 8f;
    [Range(0, 10)]
    [SerializeField] private float returnSpeed = 10f;

    private InputAction moveAction;
    private Vector3 startPos;
    private float timer = 0;

    private void Start()
    {
        startPos = transform.localPosition;

        moveAction = InputSystem.actions.FindAction("Move");
    }

    private void Update()
    {
        Vector2 input = moveAction.ReadValue<Vector2>();
        // Stick or key magnitude is clamped to 0..1, so partial stick tilt scales the bob down.
        float inputAmount = Mathf.Clamp01(input.magnitude);

        // Input below 0.1 counts as idle, which ignores small stick drift.
        if (inputAmount > 0.1f)
        {
            timer += Time.deltaTime * bobSpeed;
            // Example: bobAmount 0.05 at full input swings ±0.05 around startPos. A bobSpeed of 8
            // gives one cycle every 2π/8 ≈ 0.79 s.
            float bob = Mathf.Sin(timer) * bobAmount * inputAmount;
            transform.localPosition = startPos + Vector3.up * bob;
        }
        else
        {
            // Resetting the phase makes the next bob start at sin(0) = 0.
            timer = 0;
            transform.localPosition = Vector3.Lerp(transform.localPosition, startPos, Time.deltaTime * returnSpeed);
        }
    }
}
