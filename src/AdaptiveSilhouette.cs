/*
 * Sizes the attached Image's RectTransform to fit a sprite. SetSprite assigns the sprite, then
 * FitToSprite fits its aspect ratio into a maxWidth by maxHeight box and caps each side at
 * maxScale times the sprite's size at 100 pixels per unit.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class AdaptiveSilhouette : MonoBehaviour
{
    [SerializeField] private float maxWidth = 0.4f;
    [SerializeField] private float maxHeight = 0.3f;
    [SerializeField] private float maxScale = 2f;

    private Image _image;

    void Awake() => _image = GetComponent<Image>();

    public void SetSprite(Sprite sprite)
    {
        _image.sprite = sprite;
        FitToSprite(sprite);
    }

    void FitToSprite(Sprite sprite)
    {
        if (sprite == null) return;

        float W = sprite.rect.width;
        float H = sprite.rect.height;
        float ppu = 100f;
        float baseW = W / ppu;
        float baseH = H / ppu;
        float aspectRatio = W / H;
        float boxRatio = maxWidth / maxHeight;

        float width, height;
        if (aspectRatio > boxRatio)
        {
            width = maxWidth;
            height = maxWidth / aspectRatio;
        }
        else
        {
            height = maxHeight;
            width = maxHeight * aspectRatio;
        }

        // Cap example: a 10x5 px sprite is 0.1x0.05 units, giving caps of 0.2 and 0.1, so the
        // 0.4x0.2 box fit shrinks to 0.2x0.1.
        width = Mathf.Min(width, baseW * maxScale);
        height = Mathf.Min(height, baseH * maxScale);

        GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
    }
}
