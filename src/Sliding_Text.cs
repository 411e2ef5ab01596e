using UnityEngine;
using TMPro;
using System.Collections;

public class Sliding_Text : MonoBehaviour
{
    public TextMeshProUGUI textElement; // Drag your TMP component here
    public RectTransform visualChild;   // Drag the Visual child here
    public CanvasGroup canvasGroup;     // Drag a CanvasGroup here (on Visual child)

    /// <summary>
    /// Nothing starts on its own, so Setup must be called.
    /// </summary>
    public void Setup()
    {
        StartCoroutine(LifeRoutine());
    }

    IEnumerator LifeRoutine()
    {
        // 1. Pop In
        float t = 0;
        // The pop-in takes about 0.2 s, and Lerp clamps the final scale to one.
        while (t < 1) { t += Time.deltaTime * 5; transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t); yield return null; }

        // Holds for 2 s before leaving.
        yield return new WaitForSeconds(2f);

        // 2. Slide Away
        t = 0;
        Vector2 startPos = visualChild.anchoredPosition;
        // Slides 500 units to the right over about 0.33 s while fading out.
        Vector2 endPos = startPos + new Vector2(500, 0);

        while (t < 1)
        {
            t += Time.deltaTime * 3;
            visualChild.anchoredPosition = Vector2.Lerp(startPos, endPos, t);
            if (canvasGroup) canvasGroup.alpha = 1 - t;
            yield return null;
        }

        // Destroys the whole object, not only the visual child.
        Destroy(this.gameObject);
    }
}
