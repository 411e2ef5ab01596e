/*
 * Public handlers that pass a player color to the TeamColorManager singleton, and do nothing when
 * no instance exists.
 */
using UnityEngine;

public class ColorChangerUI : MonoBehaviour
{
    public void SetRandomColor()
    {
        // Hue ranges over 0–1 while saturation and value are fixed at 1, so only fully saturated,
        // bright colors come out.
        Color chosenColor = Random.ColorHSV(0, 1, 1, 1, 1, 1);
        if (TeamColorManager.instance != null)
        {
            TeamColorManager.instance.ChangePlayerColor(chosenColor);
        }
    }
    public void SetColorBlue ()
    {
        if (TeamColorManager.instance != null)
        {
            TeamColorManager.instance.ChangePlayerColor(Color.blue);
        }
    }
}
