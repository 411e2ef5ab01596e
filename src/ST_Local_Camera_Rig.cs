/*
 * Drives a first-person camera rig. Look input, recoil and direct setters move a target yaw and
 * pitch, and LateUpdate eases the real angles toward them with SmoothDampAngle before writing them
 * to the pitch pivot, yaw pivot and body. The rig can act as a singleton, loads mouse sensitivity
 * from PlayerPrefs and listens to settings and pause events for sensitivity changes, unhooking
 * them on destroy. Field of view is steered through a CM_Fov_Override, either snapped or lerped
 * toward a target that can be reset to the FOV read at Start.
 */
using UnityEngine;
using UnityEngine.UI;
using Unity.Cinemachine;
using UnityEngine.InputSystem;

public class ST_Local_Camera_Rig : MonoBehaviour
{
    public static ST_Local_Camera_Rig Instance {
        get;
        private set;
    }

    [Header("Parameters")]
    [SerializeField] private bool isSingleton = true;
    [SerializeField] private bool hasCamera = true;
    public float oldSensitivity = 1f;
    public float sensitivity = 1f;
    public float minPitch = -80f;
    public float maxPitch = 80f;
    public float smoothTime = 0.05f;

    //
    // Camera
    //
    [Header("References")]
    [SerializeField] private Transform cameraTransform;
    private float baseFOV = 60f;
    private float targetFOV;
    private float fovSpeed = 12f;
    private bool fovsmooth = true;

    public Camera mainCamera;
    public CinemachineCamera virtualCamera;

    public Transform body;
    public Transform yawPivot;
    public Transform pitchPivot;
    public Transform tiltPivot;

    public CM_Fov_Override fovExt;

    //
    // Inputs
    //
    private float pitch;
    private float yaw;

    private float targetPitch;
    private float targetYaw;

    private float pitchVelocity;
    private float yawVelocity;


    //
    // Droite line
    //
    private float MIN_LENGTH_THRESHOLD = 0.0001f;
    private float deltaTime;

    //
    // Private Attributes
    //
    private Pause_Manager pauseManager;
    int cameraUpdateCounter;

    void Start() {

        //
        // Singleton
        //
        if(isSingleton) {

            // A second rig destroys itself and returns before touching Instance or subscribing to
            // any event.
            if (Instance != null && Instance != this) {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            float sensi = PlayerPrefs.GetFloat("mouse_sensitivity");
            // PlayerPrefs returns 0 for a missing key, so an unset or non-positive stored value
            // falls back to 0.5; both sensitivity fields get the same value.
            oldSensitivity = sensitivity = sensi <= 0 ? 0.5f : sensi;
        }


        var settings = Settings_Manager.instance;
        if (settings != null) {
            settings.OnSensiChanged += SetSensitivity;
        }
        
        //
        // Camera 
        //
        if(hasCamera) {
            baseFOV     = virtualCamera.Lens.FieldOfView;
            // Unity's implicit bool is false for a null or destroyed override, in which case the
            // lens FOV is kept.
            baseFOV     = (bool)fovExt ? fovExt.CurrentFov : baseFOV;
            targetFOV   = baseFOV;
        }

        pauseManager = Pause_Manager.Instance;
        if(pauseManager != null) pauseManager.SensiAction += SetSensitivity;
        else Debug.LogWarning("PauseManager instance is null");
    }

    void UpdateControls() {
        var gamepad = InputSystem.GetDevice<Gamepad>();
        var mouse = InputSystem.GetDevice<Mouse>();
        var keyboard = InputSystem.GetDevice<Keyboard>();

        // Gamepad activity this frame skips the restore; otherwise a mouse move with squared delta
        // above 0.5, or a fresh key press, resets sensitivity to oldSensitivity.
        if (gamepad != null && gamepad.wasUpdatedThisFrame) return;
        if(mouse != null) {
            if(mouse.delta.ReadValue().sqrMagnitude > 0.5f) {
                sensitivity = oldSensitivity;
                return;
            }
        }

        if(keyboard != null) {
            if (keyboard.anyKey.wasPressedThisFrame)
                sensitivity = oldSensitivity;
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        if (Settings_Manager.instance != null) Settings_Manager.instance.OnSensiChanged -= SetSensitivity;
        if (pauseManager != null) pauseManager.SensiAction -= SetSensitivity;
    }

    public void AddYaw(float _delta) {
        // Yaw is left unbounded; LateUpdate's SmoothDampAngle still turns the short way toward it.
        targetYaw += _delta;
    }

    public void AddPitch(float _delta) {
        targetPitch = Mathf.Clamp(
            targetPitch + _delta,
            minPitch,
            maxPitch
        );
    }


    public void SetYaw(float _yaw) { targetYaw = _yaw; }
    public void SetPitch(float _pitch) { targetPitch = _pitch; }

    public void AddRecoil(Vector2 _recoil, float _randomness = 0.2f)
    {
        // Yaw gets an additive jitter in plus or minus randomness and pitch a 0.9 to 1.1 scale:
        // recoil (0.5, -2) moves yaw by 0.3 to 0.7 and pitch by -1.8 to -2.2 before the clamp.
        float random = Random.Range(-_randomness, _randomness);
        float verticalScale = Random.Range(0.9f, 1.1f);
        
        AddYaw(_recoil.x + random);
        AddPitch(_recoil.y * verticalScale);
    }

    public void SetFOV(float fov, bool smooth = true, float speed = 12f)
    {
        // Without an override nothing is stored, so targetFOV keeps its previous value.
        if (!fovExt) return;

        targetFOV = fov;
        fovsmooth = smooth;
        fovSpeed = speed;
    }

    /// <summary>
    /// baseFOV is the value captured in Start, or 60 when hasCamera is off.
    /// </summary>
    public void ResetFOV(bool smooth = true, float speed = 12f) { SetFOV(baseFOV, smooth, speed); }
    public void SetTilt(float _angle) {
        if(!tiltPivot) return;

        tiltPivot.localRotation = Quaternion.Euler(0f, 0f, _angle);
    }

    //
    // Use once per fixedUpdate
    //
    public void ApplyLookInput(Vector2 _lookdelta, float _dt = -1f) {
        // Deltas shorter than 0.01 (squared length under 0.0001) are ignored; vertical input is
        // subtracted, so upward movement lowers pitch, which in Unity's Euler x tilts the view up.
        if(_lookdelta.sqrMagnitude < MIN_LENGTH_THRESHOLD) return;

        targetYaw   += (_lookdelta.x * sensitivity);
        targetPitch -= (_lookdelta.y * sensitivity);

        targetPitch = Mathf.Clamp(targetPitch, minPitch, maxPitch);
        // -1 means use Time.deltaTime.
        deltaTime = _dt != -1f ?  _dt : Time.deltaTime;
        cameraUpdateCounter++;
    }

    public Vector2 GetTargetRotation() { return new Vector2( targetYaw, targetPitch ); }
    public void SetSensitivity(float _value) {
        oldSensitivity = _value;
        sensitivity = _value;
    }

    void Update() {
        UpdateControls();
    }

    void LateUpdate() {
        pitch = Mathf.SmoothDampAngle(
            pitch,
            targetPitch,
            ref pitchVelocity,
            smoothTime
        );

        if(pitchPivot != null){
            pitchPivot.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        }

        // SmoothDampAngle wraps through 360 degrees, so a targetYaw of 370 is reached from 350 by
        // a 20-degree turn.
        yaw = Mathf.SmoothDampAngle(
            yaw,
            targetYaw,
            ref yawVelocity,
            smoothTime
        );

        if (yawPivot != null)
        {
            yawPivot.localRotation = Quaternion.Euler(0f, yaw, 0f);
        }

        if(body != null) {
            // The body receives the same smoothed yaw as the yaw pivot, so the character turns
            // with the camera.
            body.localRotation = Quaternion.Euler(0f, yaw, 0f);
        }

        if (fovExt)
        {
            if (!fovsmooth)
            {
                fovExt.CurrentFov = targetFOV;
            }
            else {
                // At fovSpeed 12 and a 0.02 step, 24% of the remaining gap closes per frame.
                fovExt.CurrentFov = Mathf.Lerp(
                    fovExt.CurrentFov, targetFOV, fovSpeed * Time.deltaTime
                );
            }
        }
    }
}
