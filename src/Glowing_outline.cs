/*
 * Pulses the alpha of the Image on this object with a sine wave while it is active, and destroys
 * the object after about 6 seconds of active time.
 */
using UnityEngine;
using UnityEngine.UI;

public class Glowing_outline : MonoBehaviour
{
    [SerializeField]
    private float speed;
    private Image _image;
    private float timer;

    void Start()
    {
        _image = gameObject.GetComponent<Image>();
    }

    void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            timer += Time.deltaTime;
            float alpha = ReMap(Mathf.Sin(Time.time * speed));
            Color imageColor = _image.color;
            imageColor.a = alpha;
            _image.color = imageColor;
            if (timer>6){
                Destroy(gameObject);
            }
        }
    }
    private float ReMap(float _alpha)
    {
        // Maps the sine output from [-1, 1] linearly onto an alpha in [0.05, 0.4]; e.g. 0 gives
        // 0.05 + 1 × 0.35 / 2 = 0.225.
        return 0.05f + (_alpha - -1f) * (0.4f - 0.05f) / (1f - -1f);
    }
}
