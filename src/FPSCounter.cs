/*
 * Shows the average frame rate over each polling window in a UI text.
 */
using UnityEngine;
using TMPro;

public class FPSCounter : MonoBehaviour
{
    public TextMeshProUGUI fpsText;
    public float pollingTime = 0.5f;

    private float time;
    private int frameCount;

    void Update()
    {
        // Unscaled time keeps the reading correct when Time.timeScale is changed.
        time += Time.unscaledDeltaTime;
        frameCount++;

        if (time >= pollingTime)
        {
            // The result is an average over the window: for example, 30 frames in 0.5 s gives 60
            // FPS.
            int fps = Mathf.RoundToInt(frameCount / time);
            fpsText.text = fps.ToString() + " FPS";

            // Subtracting the window keeps any overshoot for the next window, instead of
            // discarding it.
            time -= pollingTime;
            frameCount = 0;
        }
    }
}
