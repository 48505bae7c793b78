/*
 * Serializable container pairing two sprites with a TextMeshPro sprite asset and a glyph name
 * string.
 */
using UnityEngine;
using TMPro;

[System.Serializable]
public class GlyphData
{
    public Sprite sprite;
    public Sprite fontSprite;
    public TMP_SpriteAsset spriteAsset;
    public string spriteAssetGlyphName;
}
