using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes a canvas follow the UI scale setting: the canvas scaler's own size is multiplied by
/// GlobalSettings.UIScale (a smaller reference resolution when scaling with the screen size), and
/// a change of the setting is applied in the next frame.
/// </summary>
public class GetCanvasScaleFromSettings : MonoBehaviour
{
    private CanvasScaler canvasScaler;
    private float baseScaleFactor;
    private Vector2 baseReferenceResolution;
    private float? appliedUIScale;

    private void Awake()
    {
        canvasScaler = GetComponent<CanvasScaler>();

        if (canvasScaler != null)
        {
            baseScaleFactor = canvasScaler.scaleFactor;
            baseReferenceResolution = canvasScaler.referenceResolution;
        }
    }

    private void OnEnable()
    {
        Apply();
    }

    private void Update()
    {
        if (appliedUIScale != GlobalSettings.UIScale)
        {
            Apply();
        }
    }

    private void Apply()
    {
        if (canvasScaler == null || GlobalSettings.UIScale <= 0f)
        {
            return;
        }

        appliedUIScale = GlobalSettings.UIScale;

        switch (canvasScaler.uiScaleMode)
        {
            case CanvasScaler.ScaleMode.ConstantPixelSize:
                canvasScaler.scaleFactor = baseScaleFactor * GlobalSettings.UIScale;
                break;
            case CanvasScaler.ScaleMode.ScaleWithScreenSize:
                canvasScaler.referenceResolution = baseReferenceResolution / GlobalSettings.UIScale;
                break;
        }
    }
}
