/*
 * Keeps the weapon camera's field of view in a fixed ratio to the main camera's, so zooming the
 * main camera scales the weapon view too.
 */
using UnityEngine;

public class Weapon_Camera : MonoBehaviour
{
    [SerializeField] private Camera mainCam;
    private Camera cameraWeapon;

    private float fovRatio;

    private void Start()
    {
        cameraWeapon = GetComponent<Camera>();

        if (mainCam != null)
        {
            // The ratio is taken once at start. Example: weapon 60 and main 90 give 0.667, so if
            // main later becomes 60, weapon becomes 40.
            fovRatio = cameraWeapon.fieldOfView / mainCam.fieldOfView;
        }
        else
        {
            Debug.LogError("Main Camera not assigned to Weapon_Camera script!");
        }
    }

    private void Update()
    {
        if (mainCam != null && cameraWeapon != null)
        {
            cameraWeapon.fieldOfView = mainCam.fieldOfView * fovRatio;
        }
    }
}
