/*
 * Every frame, shows one of two sprites on this Image depending on whether a given panel is
 * active, and sizes it to the sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class Title_Stay : MonoBehaviour
{
    [SerializeField] Sprite _spriteIn;
    [SerializeField] Sprite _spriteOut;
    [SerializeField] GameObject _panel;

    private void Update()
    {
        if (_panel.gameObject.activeInHierarchy)
        {
            GetComponent<Image>().sprite = _spriteIn;
            // SetNativeSize resizes the RectTransform to the sprite's pixel dimensions.
            GetComponent<Image>().SetNativeSize();
        }
        else
        {
            GetComponent<Image>().sprite = _spriteOut;
            GetComponent<Image>().SetNativeSize();
        }
    }
}
