/*
 * Each frame, stretches this RectTransform from the slider's zero point to its current value, so
 * negative values fill leftward.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class AdaptingSliderFill : MonoBehaviour
{
    [SerializeField]
    Slider slider;
    RectTransform rectTransform;

    void Awake()
    {
        // Clearing fillRect keeps the Slider from resizing a fill rect of its own.
        slider.fillRect = null;
        rectTransform = GetComponent<RectTransform>();
    }

    void Update()
    {
        // With min -10 and max 10, zero maps to 0.5; value 5 gives x anchors 0.5..0.75, value -5
        // gives 0.25..0.5.
        var valueNormal = Mathf.InverseLerp(slider.minValue, slider.maxValue, 0);
        var val = Mathf.InverseLerp(slider.minValue, slider.maxValue, slider.value);
        rectTransform.anchorMin = new Vector2(Mathf.Clamp(val, 0, valueNormal), 0);
        rectTransform.anchorMax = new Vector2(Mathf.Clamp(val, valueNormal, 1), 1);
        rectTransform.offsetMin = rectTransform.offsetMax = Vector2.zero;
    }
}
