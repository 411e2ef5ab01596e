/*
 * Mirrors PlayerLevel on screen: level-ups rewrite the level number, and XP changes rewrite the
 * "current/needed" text and animate the fill bar toward the new ratio over half a second while
 * raising the pitch of an XP sound. A new change stops the running animation and starts from the
 * bar's current width.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class LevelUI : MonoBehaviour
{

    [SerializeField] PlayerLevel playerLevel;
    [SerializeField] RectTransform xpBarFill;
    [SerializeField] RectTransform xpBarBackground;

    [SerializeField] TextMeshProUGUI xpTextAmount;
    [SerializeField] TextMeshProUGUI levelTextAmount;

    Coroutine LerpCoroutine;
    void Start()
    {
        playerLevel.OnXPChanged += OnXPChanged;
        playerLevel.OnLevelUp += OnLevelUp;

        //on start initializing ui first state
        xpBarFill.sizeDelta = new Vector2(0, xpBarBackground.sizeDelta.y);

    }

    private IEnumerator AnimateBar(float targetRatio)
    {
        float duration = 0.5f;
        float elapsed = 0f;
        float startWidth = xpBarFill.sizeDelta.x;
        // Example: a 400-wide background and a ratio of 0.25 give a 100-wide target.
        float targetWidth = xpBarBackground.sizeDelta.x * targetRatio;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            float smoothT = Mathf.SmoothStep(0f, 1f, t);

            AudioManager.instance?.SetPitch("XP", t);

            float newWidth = Mathf.Lerp(startWidth, targetWidth, smoothT);
            xpBarFill.sizeDelta = new Vector2(newWidth, xpBarFill.sizeDelta.y);

            AudioManager.instance?.PlaySound("XP", this.gameObject, false);
            yield return null;
        }

        // Snaps to the exact target, since the last frame may step past the duration.
        xpBarFill.sizeDelta = new Vector2(targetWidth, xpBarFill.sizeDelta.y);
    }

    private void OnXPChanged(float _currentXP, float _xpNeeded, float _amount)
    {
        float _visualXP = _currentXP;

        // Only the text is capped at the needed amount; the bar ratio below uses the raw value.
        if (_visualXP > _xpNeeded) { _visualXP = _xpNeeded; }

        xpTextAmount.text = _visualXP.ToString("F0") + "/" + _xpNeeded.ToString("F0");

        float _barRatio = _currentXP / _xpNeeded;
        if (LerpCoroutine != null)
        {
            StopCoroutine(LerpCoroutine);
        }

        LerpCoroutine = StartCoroutine(AnimateBar(_barRatio));
    }

    
    private void OnLevelUp(int _currentLevel)
    {
        levelTextAmount.text = _currentLevel.ToString();
    }
}
