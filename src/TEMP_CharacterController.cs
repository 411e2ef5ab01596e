/*
 * Moves a Rigidbody from the Move action in FixedUpdate and leans the camera rig against sideways
 * input; Start also locks and hides the cursor. It depends on ST_Local_Camera_Rig.Instance being
 * set.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class TEMP_CharacterController : MonoBehaviour
{
    [Header("Parameters")]
    [SerializeField] private float speed = 1f;
    [SerializeField] private float maxVelocity = 50f;
    [SerializeField] private float maxTilt = 3f;
    [SerializeField] private float tiltSpeed = 10f;

    [Header("References")]
    [SerializeField] private Camera_Tilt camTilt;

    private InputAction moveAction;
    private InputAction lookAction;
    private Rigidbody rbody;

    private float currentTilt;

    void Start() {
        moveAction = InputSystem.actions.FindAction("Move");
        lookAction = InputSystem.actions.FindAction("Look");
        rbody = GetComponent<Rigidbody>();

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void Update() {
    }

    void HandleTilt(Vector2 _dir) {
        // Leans opposite to strafe input: full right (x = 1) with maxTilt 3 targets -3 degrees;
        // Time.deltaTime inside FixedUpdate returns the fixed step.
        float target = -_dir.x * maxTilt;
        currentTilt = Mathf.Lerp(currentTilt, target, tiltSpeed * Time.deltaTime);

        ST_Local_Camera_Rig.Instance.SetTilt(currentTilt);
    }

    void FixedUpdate() {
        Vector2 moveDir = moveAction.ReadValue<Vector2>();
        HandleTilt(moveDir);

        if (moveAction.IsPressed()) {
            Vector3 forwardVelocity = transform.forward * moveDir.y + transform.right * moveDir.x;
            // Velocity is replaced, not added, and only while current speed is under maxVelocity;
            // the vertical component is set to 0 each step.
            if (rbody.linearVelocity.magnitude < maxVelocity)
                rbody.linearVelocity = new Vector3(forwardVelocity.x * speed, 0, forwardVelocity.z * speed);
        }
        else rbody.linearVelocity = Vector3.zero;
    }
}
