// Stand-in for the Unity engine (Unity.Cinemachine): cameras, extensions and impulses keep their fields; nothing is rendered.
namespace Unity.Cinemachine
{
    using UnityEngine;

    public struct LensSettings { public float FieldOfView; public float NearClipPlane; public float FarClipPlane; public float Dutch; public static LensSettings Default => new LensSettings { FieldOfView = 60f, NearClipPlane = 0.1f, FarClipPlane = 5000f }; }
    public struct CameraState { public LensSettings Lens; public Vector3 RawPosition; public Quaternion RawOrientation; }
    public struct CameraTarget { public Transform TrackingTarget; public Transform LookAtTarget; public bool CustomLookAtTarget; }
    public static class CinemachineCore { public enum Stage { Body, Aim, Noise, Finalize } }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public int Priority = 0;
        public virtual Transform Follow { get; set; }
        public virtual Transform LookAt { get; set; }
    }
    public class CinemachineCamera : CinemachineVirtualCameraBase
    {
        public LensSettings Lens = LensSettings.Default;
        public CameraTarget Target;
        public override Transform Follow { get => Target.TrackingTarget; set => Target.TrackingTarget = value; }
        public override Transform LookAt { get => Target.LookAtTarget; set => Target.LookAtTarget = value; }
    }
    public class CinemachineBrain : MonoBehaviour { }
    public abstract class CinemachineExtension : MonoBehaviour
    {
        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
    }
    public class CinemachineRecomposer : CinemachineExtension
    {
        public float Tilt, Pan, Dutch, ZoomScale = 1f;
        /// <summary>
        /// Empty in this stub, so Tilt, Pan, Dutch and ZoomScale never change the camera state;
        /// Cinemachine applies them to the lens and orientation.
        /// </summary>
        protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime) { }
    }
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public Vector3 DefaultVelocity = Vector3.down;
        public int impulses { get; private set; }
        /// <summary>
        /// Every overload only adds to the impulses count; Cinemachine sends an impulse signal to
        /// its listeners.
        /// </summary>
        public void GenerateImpulse() => impulses++;
        public void GenerateImpulse(float force) => impulses++;
        public void GenerateImpulse(Vector3 velocity) => impulses++;
        public void GenerateImpulseWithForce(float force) => impulses++;
    }
}
