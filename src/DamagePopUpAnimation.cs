/*
 * Animates a damage pop-up: once Init supplies the text, each frame samples the opacity, scale and
 * height curves at the elapsed time, then destroys the object when the opacity curve ends.
 */
using TMPro;
using UnityEngine;

public class DamagePopUpAnimation : MonoBehaviour
{
    [SerializeField] private AnimationCurve opacityCurve;
    [SerializeField] private AnimationCurve scaleCurve;
    [SerializeField] private AnimationCurve heightCurve;
    private TextMeshProUGUI text;
    private Vector3 origin;
    private Color actualColor;
    private float timer;

    /// <summary>
    /// Must run before anything animates. The color is copied here, so any later change to
    /// text.color is overwritten each frame by this copy with a new alpha.
    /// </summary>
    public void Init(TextMeshProUGUI _text)
    {
        text = _text;
        actualColor = text.color;
        origin = transform.localPosition;
    }

    private void Update()
    {
        if (text != null)
        {
            // Blend color
            actualColor.a = opacityCurve.Evaluate(timer);
            text.color = actualColor;

            // Blend scale
            transform.localScale = new Vector3(-scaleCurve.Evaluate(timer), scaleCurve.Evaluate(timer), 1);

            // Blend position
            transform.localPosition = origin + new Vector3(0, heightCurve.Evaluate(timer), 0);

            // The curves are sampled before the increment, so the first frame uses time zero.
            timer += Time.deltaTime;

            // Manage lifetime
            if (timer >= opacityCurve.keys[opacityCurve.length - 1].time)
                Destroy(this.gameObject);
        }
        else
        {
            Debug.Log("Can't execute the animation because the pop-up text isn't assigned. ('DamagePopAnimation.cs' script -> 'Update()' function)");
        }
    }
}
