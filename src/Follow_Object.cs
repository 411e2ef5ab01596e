/*
 * Makes this object trail a target at the offset it had in Awake, easing there each LateUpdate
 * with SmoothDamp and optionally copying the target's rotation outright.
 */
using UnityEngine;         
using UnityEngine.InputSystem;

public class Follow_Object : MonoBehaviour {
    [SerializeField] public Transform target;
    public float smoothTime = 0.05f;
    private Vector3 positionOffset;
    private Vector3 velocity = Vector3.zero;

    [SerializeField] public bool followAngle = false;

    void Awake() {
        // Requires target to be assigned when Awake runs; the offset is captured only once.
        positionOffset = transform.position - target.position;
    }

    void LateUpdate() {
        Vector3 targetPosition = target.position + positionOffset;
        transform.position = Vector3.SmoothDamp(transform.position, targetPosition, ref velocity, smoothTime);

        if (followAngle) transform.rotation = target.rotation;
    }
}
