/*
 * Shows an input binding as its sprite. When an AspectRatioFitter sits on the same object, it also
 * sets the fitter's ratio to the sprite's width divided by its height.
 */
using InputActionsSystem;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DesktopBindingIconDefault : DesktopBindingIcon
{
    [SerializeField] private Image image;

    private IInputAction binding;

    public override void SetBinding(IInputAction binding)
    {
        this.binding = binding;
        UpdateUI();
    }

    private void UpdateUI()
    {
        // A null binding returns early, so the previous sprite and ratio stay on screen.
        if (binding == null)
        {
            return;
        }

        image.sprite = binding.GetSprite();
        UpdateRatio();
    }

    [Button]
    private void UpdateRatio()
    {
        if (image.sprite == null)
        {
            return;
        }

        if (GetComponent<RectTransform>() == null)
        {
            return;
        }

        AspectRatioFitter fitter = GetComponent<AspectRatioFitter>();

        if (fitter == null)
        {
            return;
        }

        // Example: a 64x32 sprite gives a ratio of 2, so the fitter keeps the icon twice as wide
        // as it is tall.
        float ratio = image.sprite.rect.width / image.sprite.rect.height;
        fitter.aspectRatio = ratio;
    }
}
