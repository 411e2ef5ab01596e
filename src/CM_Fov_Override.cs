/*
 * Cinemachine extension that overwrites the lens field of view with CurrentFov while Active is
 * true.
 */
using Unity.Cinemachine;
using UnityEngine;

public class CM_Fov_Override : CinemachineExtension
{
    [Range(1, 179)]
    public float CurrentFov = 60f;
    public bool Active = true;

    protected override void PostPipelineStageCallback(
       CinemachineVirtualCameraBase vcam,
       CinemachineCore.Stage stage, ref CameraState state,
       float deltaTime)
    {
        if (!Active) return;

        if (stage == CinemachineCore.Stage.Finalize)
        {
            // Lens is a struct, so the copy is changed and then assigned back.
            var lens = state.Lens;
            lens.FieldOfView = CurrentFov;
            state.Lens = lens;
        }
    }
}
