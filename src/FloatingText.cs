/*
 * Shows a short-lived text label that drifts upward, fades out and then destroys its own
 * GameObject. Start takes the text and RectTransform from the same object, shifts the label by a
 * random offset and picks a random upward heading. Update then moves it, fades it and removes it
 * once the timer reaches timeBeforeDisappear.
 */
using UnityEngine;
using TMPro;

public class FloatingText : MonoBehaviour
{
    [SerializeField] private float speed = 100f;
    [SerializeField] private float timeBeforeDisappear = 1.5f;
    [SerializeField] private float spreadRange = 50f;


    private TextMeshProUGUI m_TextMeshPro;
    private RectTransform rectTransform;
    private Color initialColor;
    private Vector3 moveDirection;
    private float timer = 0f;

    private void Start()
    {
        m_TextMeshPro = GetComponent<TextMeshProUGUI>();
        rectTransform = GetComponent<RectTransform>();
        initialColor = m_TextMeshPro.color;

        rectTransform.anchoredPosition += new Vector2(UnityEngine.Random.Range(-spreadRange, spreadRange), UnityEngine.Random.Range(-spreadRange, spreadRange));

        // set exit angle to 70 - 110
        float angle = UnityEngine.Random.Range(70f, 110f) * Mathf.Deg2Rad;

        // set direction
        moveDirection = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
    }

    private void Update()
    {
        timer = timer + Time.deltaTime;

        transform.position = transform.position + (moveDirection * speed * Time.deltaTime);

        // fade alpha
        float alpha = Mathf.Lerp(1f, 0f, (timer - timeBeforeDisappear * 0.5f) / (timeBeforeDisappear * 0.5f));

        // Lerp clamps negative fractions, so alpha stays 1 for the first half of the lifetime.
        // With 1.5 s it starts fading at 0.75 s, is 0.5 at 1.125 s and reaches 0 at 1.5 s.
        m_TextMeshPro.color = new Color(initialColor.r, initialColor.g, initialColor.b, alpha);

        if (timer >= timeBeforeDisappear)
        {
            Destroy(gameObject);
        }
    }
}
