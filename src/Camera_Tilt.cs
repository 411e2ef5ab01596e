using UnityEngine;

public class Camera_Tilt : MonoBehaviour
{
    [Header("Parameters")]
    [SerializeField] private float maxTilt = 3f;   // angle en degrés
    [SerializeField] private float tiltSpeed = 10f;   // vitesse d'interpolation (lisse)

    private float currentTilt;

    /// <summary>
    /// The roll eases toward the target only while this is called each frame. With xDir = 1 and the
    /// default maxTilt of 3, the target is -3°.
    /// </summary>
    public void UpdateTilt(float xDir)
    {
        float targetTilt = -xDir * maxTilt; // Inversion pour pancher dans le sens de l'inclinaison
        currentTilt = Mathf.Lerp(currentTilt, targetTilt, tiltSpeed * Time.deltaTime);
        transform.localRotation = Quaternion.Euler(0f, 0f, currentTilt); // Le "0f" au premier plan change le sens du pancher
    }
}
