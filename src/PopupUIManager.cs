/*
 * Slides a title-and-message popup in from the side, holds it for five seconds, then slides it
 * back out. ShowMessage restarts the sequence from the hidden position if one is already running.
 */
using System.Collections;
using TMPro;
using UnityEngine;


public class PopupUIManager : MonoBehaviour
{
    [Header("Popup Manager")]
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI message;

    private float DEFAULT_ERROR_TIME = 5.0f;

    private RectTransform rect;

    private Vector3 outsidePos;
    private Vector3 insidePos;

    private Coroutine currentCoroutine;

    private void Start()
    {
        rect = GetComponent<RectTransform>();
        insidePos = rect.position;
        // The hidden position is one rect width to the right, less twice the anchored x; e.g.
        // width 400 and anchored x -20 give 440 units.
        outsidePos = insidePos + new Vector3(rect.rect.width - 2*rect.anchoredPosition.x, 0, 0);
        
        rect.position = outsidePos;

        currentCoroutine = null;
    }

    public void ShowMessage(string _title, string _message)
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }

        currentCoroutine = StartCoroutine(DisplayMessage(_title, _message, DEFAULT_ERROR_TIME));
    }

    IEnumerator DisplayMessage(string _title, string _message, float _time)
    {
        rect.position = outsidePos;

        SetTitle(_title);
        SetMessage(_message);
        
        while (Vector3.Distance(rect.position, insidePos) > 1.0f) {
            // Each frame moves 10×deltaTime of the remaining distance, about a sixth at 60 fps, so
            // it eases out and stops once within 1 unit.
            rect.position = Vector3.Lerp(rect.position, insidePos, 10.0f * Time.deltaTime);
            yield return null;
        }

        rect.position = insidePos;

        yield return new WaitForSeconds(_time);

        while (Vector3.Distance(rect.position, outsidePos) > 1.0f)
        {
            rect.position = Vector3.Lerp(rect.position, outsidePos, 10.0f * Time.deltaTime);
            yield return null;
        }

        rect.position = outsidePos;
    }

    private void SetTitle(string _title) => title.text = _title;
    private void SetMessage(string _msg) => message.text = _msg;

}
