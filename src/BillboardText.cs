/*
 * Keeps a world-space TextMeshPro label turned the same way as the main camera and lets other code
 * change its text.
 */
using UnityEngine;
using TMPro;
using Online.Shared.Utils;

public class BillboardText : MonoBehaviour
{
    [Header("Billboard Text - Properties")]
    [SerializeField] TextMeshPro text;
    Validator<Camera> mainCamera;

    void Start()
    {
        mainCamera = new();

        if (Camera.main != null)
            mainCamera.Set(Camera.main, true);
    }

    public void SetText(string _text)
    {
        if (text != null)
            text.text = _text;
    }

    void LateUpdate()
    {
        // Runs in LateUpdate, after the camera has moved this frame, so the label copies the
        // camera's final forward vector and faces the same way as the view.
        if (mainCamera.TryGet(out Camera cached))
            transform.forward = cached.transform.forward;
    }
}
