/*
 * Each LateUpdate turns look input into a smoothed pitch on one object and a smoothed yaw shared
 * by another object and the body, then eases the camera's field of view. Holding the right mouse
 * button eases toward 50, otherwise toward 60. A call with lockFovUntilDone set takes over the
 * field of view until it comes within 0.3 of the locked value, and the right-button zoom is
 * ignored until then.
 */
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.InputSystem;

public class Camera_Controller : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Camera mainCamera;
    [SerializeField] private GameObject camYaw;
    [SerializeField] private GameObject camPitch;
    [SerializeField] private GameObject body;

    [Header("Parameters")]
    [SerializeField] private float sensitivity = 1f;
    [SerializeField] private float minPitch = -80f;
    [SerializeField] private float maxPitch = 80f;
    [SerializeField] private float smoothTime = 1f;

    private InputAction lookAction;
    private float pitch, targetPitch, pitchVelocity;
    private float yaw, targetYaw, yawVelocity;

    private bool overrideFov = false;
    private float lockFOVValue = 0f;

    void Start(){
        lookAction = InputSystem.actions.FindAction("Look");
    }

    void LateUpdate(){
        Debug.Log("Testing !");
        MoveCamera();
        if(!overrideFov){
            if (Mouse.current.rightButton.IsPressed())
            {
                SetFOV(50f, true, 10);
            }
            else
            {
                SetFOV(60f, true, 10);
            }
        }else{SetFOV(lockFOVValue, true, 20f, true);}
    }

    private void MoveCamera()
    {
        if (lookAction.IsPressed())
        {
            Vector2 rawLook = lookAction.ReadValue<Vector2>();
            // Targets change only while the action is pressed, and the smoothed angles below keep
            // easing toward them every frame. Pitch is clamped, while yaw is left unbounded.
            targetPitch -= rawLook.y * sensitivity;
            targetPitch = Mathf.Clamp(targetPitch, minPitch, maxPitch);

            targetYaw += rawLook.x * sensitivity;
        }

        // SmoothDampAngle takes the shortest way around 360, so an unbounded target yaw still
        // rotates smoothly.
        pitch = Mathf.SmoothDampAngle(pitch, targetPitch, ref pitchVelocity, smoothTime);
        camPitch.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);

        yaw = Mathf.SmoothDampAngle(yaw, targetYaw, ref yawVelocity, smoothTime);
        camYaw.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        body.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
    }

    /// <summary>
    /// Eases with Lerp, whose factor is clamped to 1. At 60 fps and speed 10 the factor is about
    /// 0.17, so going from 60 to 50 gives about 58.3 on the first frame.
    /// </summary>
    public void SetFOV(float fov = 60f, bool transition = true, float transitionSpeed = 10f, bool lockFovUntilDone = false)  {
        if(!transition){mainCamera.fieldOfView = fov;return;}
        else{mainCamera.fieldOfView = transition
            ? Mathf.Lerp(mainCamera.fieldOfView, fov, transitionSpeed * Time.deltaTime)
            : Mathf.Lerp(mainCamera.fieldOfView, fov, 1);}
        
        // While locked, LateUpdate keeps calling back here with the stored value at speed 20, and
        // the lock clears once the gap is 0.3 or less.
        if (lockFovUntilDone) {
            lockFOVValue = fov;
            Debug.Log(fov);
            Debug.Log(Mathf.Abs(fov-mainCamera.fieldOfView));
            if(Mathf.Abs(fov-mainCamera.fieldOfView) <= .3f){
                Debug.Log("override done");
                overrideFov = false;
            }else{
                overrideFov = true;
            }
        }
    }
}
