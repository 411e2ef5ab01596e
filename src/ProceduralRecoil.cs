/*
 * Produces a decaying recoil kick. ApplyRecoil adds a randomized impulse to the target offsets.
 * Each Update pulls those targets back toward zero while the current values chase them with
 * SmoothDamp. The results drive either this transform's local position or a Cinemachine
 * recomposer's tilt, pan and dutch, and local rotation in both modes.
 */
using UnityEngine;
using Unity.Cinemachine;

public class ProceduralRecoil : MonoBehaviour {

    [Header("Settings")]
    public float stiffness = 15f;
    public float damping = 8f;

    [SerializeField] private bool isCamRecoil = false;
    [SerializeField] private CinemachineRecomposer recomposer;

    [Header("Multipliers")]
    public Vector3 posMultiplier;
    public Vector3 rotMultiplier;

    private Vector3 targetPos;
    private Vector3 currentPos;
    private Vector3 posVelocity;

    private Vector3 targetRot;
    private Vector3 currentRot;
    private Vector3 rotVelocity;


    void Start() {
        
    }

    void Update() {
        // Position
        targetPos = Vector3.Lerp(targetPos, Vector3.zero, stiffness * Time.deltaTime);
        currentPos = Vector3.SmoothDamp(currentPos, targetPos, ref posVelocity, damping);

        // Rotation
        targetRot = Vector3.Lerp(targetRot, Vector3.zero, stiffness * Time.deltaTime);
        currentRot = Vector3.SmoothDamp(currentRot, targetRot, ref rotVelocity, damping);

        // Weapon or camera point
        if (!isCamRecoil) transform.localPosition = currentPos; 
        else {
            recomposer.Tilt = currentRot.x;
            recomposer.Pan  = currentRot.y;
            recomposer.Dutch  = currentRot.z;
        }

        transform.localRotation = Quaternion.Euler(currentRot);
    }

    public void ApplyRecoil(float _force) {
        // Side and vertical jitter are symmetric random ranges, while the z push here and the x
        // rotation below are fixed per shot, all scaled by force.
        targetPos += new Vector3(
            Random.Range(-posMultiplier.x, posMultiplier.x), 
            Random.Range(-posMultiplier.y, posMultiplier.y), 
            (posMultiplier.z )
        ) * _force;

        targetRot += new Vector3(
            rotMultiplier.x, 
            Random.Range(-rotMultiplier.y, rotMultiplier.y), 
            Random.Range(-rotMultiplier.z, rotMultiplier.z)
        ) * _force;
    }

}
