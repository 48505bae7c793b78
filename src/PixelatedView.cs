/*
 * Keeps a render texture at a fixed 720-pixel height, with a width that follows the camera's
 * aspect ratio. It publishes the matching scale factor to CameraUtility and points the main camera
 * at the texture.
 */
using MibeNo.CameraUtils;
using MibeNo.Debugging;
using UnityEngine;

public class PixelatedView : MonoBehaviour
{
    #region Unity Editor

    #region Inspector Variables

    [SerializeField]
    private RenderTexture renderTexture;
    [SerializeField]
    private Camera camera;

    #endregion

    #endregion

    #region Private Variables

    private Camera worldCamera;

    #endregion

    #region Unity Callback Functions

    private void Awake()
    {
        worldCamera = Camera.main;
    }

    private void Start()
    {
        UpdateRTSize();
    }

    private void Update()
    {
        if (renderTexture.width != camera.pixelWidth || renderTexture.height != camera.pixelHeight)
        {
            UpdateRTSize();
        }
    }

    #endregion

    #region Private Functions

    private void UpdateRTSize()
    {
        // For a 1920 by 1080 camera, the width becomes round(1920 / 1080 × 720) = 1280 and
        // PixelScaling becomes 0.667.
        int screenHeight = 720;
        CameraUtility.PixelScaling = screenHeight / (float)camera.pixelHeight;
        // The texture is released before its size changes and created again afterward.
        renderTexture.Release();
        renderTexture.width = Mathf.RoundToInt(camera.pixelWidth / (float)camera.pixelHeight * screenHeight);
        renderTexture.height = screenHeight;
        renderTexture.Create();

        worldCamera.targetTexture = renderTexture;
        // ResetAspect makes the main camera recompute its aspect from the resized target.
        worldCamera.ResetAspect();
    }

    #endregion
}
