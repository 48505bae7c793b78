using TMPro;
using UnityEngine;

/// <summary>
/// Draws a control's name into a square sprite, for keys that have no drawn icon: the label is set
/// to the text and the camera that sees only the label renders it into a texture.
/// </summary>
public class GlyphGenerator : MonoBehaviour
{
    [SerializeField] private Camera renderCamera;
    [SerializeField] private TMP_Text label;

    public Sprite GenerateGlyph(string text, int size)
    {
        label.text = text;

        var renderTexture = new RenderTexture(size, size, 24);
        RenderTexture previousActive = RenderTexture.active;

        renderCamera.targetTexture = renderTexture;
        renderCamera.Render();

        // The rendered pixels are copied into a readable texture the sprite can keep after the
        // render target is gone.
        RenderTexture.active = renderTexture;
        var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
        texture.ReadPixels(new Rect(0, 0, size, size), 0, 0);
        texture.Apply();
        texture.name = text;

        RenderTexture.active = previousActive;
        renderCamera.targetTexture = null;
        renderTexture.Release();
        Destroy(renderTexture);

        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        sprite.name = text;
        return sprite;
    }
}
