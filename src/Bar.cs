/*
 * Shows a normalized value on a bar in one of three ways: fill amount, RectMask2D padding or
 * anchor stretch. The fill Image's type and whether a mask is assigned pick the way.
 */
using UnityEngine;
using UnityEngine.UI;

public class Bar : MonoBehaviour
{
    [SerializeField]
    Image fillImage;
    [SerializeField]
    float sidePadding;
    [SerializeField]
    RectMask2D rectMask;

    public Image FillImage => fillImage;

    void Start()
    {
    }

    public void SetValue(float normalizedValue)
    {
        // Inputs outside 0..1 are clamped first; Image types other than Filled or Sliced throw
        // InvalidOperationException.
        normalizedValue = Mathf.Clamp01(normalizedValue);
        if (fillImage.type == Image.Type.Filled)
        {
            fillImage.fillAmount = normalizedValue;
        }
        else if (fillImage.type == Image.Type.Sliced)
        {
            if (rectMask != null)
            {
                var padPadding = rectMask.padding;
                // padding.z is the mask's right inset. With sidePadding 10 and width 200, norm is
                // 0.05, and a value of 0.5 gives maskPart 0.5 and a right inset of 100.
                var norm = sidePadding / rectMask.rectTransform.rect.width;
                var maskPart = Mathf.Lerp(norm, 1f - norm, normalizedValue);
                var paddingPart = 1f - maskPart;
                padPadding.z = paddingPart * rectMask.rectTransform.rect.width;
                rectMask.padding = padPadding;
            }
            else
            {
                RectTransform rectTransform = (RectTransform)fillImage.transform;
                rectTransform.anchorMin = new Vector2(0, rectTransform.anchorMin.y);
                // Anchors span from the left edge to normalizedValue, and the offsets below inset
                // both ends by sidePadding.
                rectTransform.anchorMax = new Vector2(normalizedValue, rectTransform.anchorMax.y);
                rectTransform.offsetMin = new Vector2(sidePadding, rectTransform.offsetMin.y);
                rectTransform.offsetMax = new Vector2(-sidePadding, rectTransform.offsetMax.y);
                // Below 0.01 the fill is hidden outright.
                fillImage.enabled = normalizedValue >= 0.01f;
            }
        }
        else throw new System.InvalidOperationException();
    }
}
