/*
 * Read-only pair of a TMP sprite asset and the name of a glyph inside it.
 */
using TMPro;

public class SpriteAssetGlyphData
{
    public TMP_SpriteAsset SpriteAsset { get; }
    public string GlyphName { get; }

    public SpriteAssetGlyphData(TMP_SpriteAsset spriteAsset, string glyphName)
    {
        SpriteAsset = spriteAsset;
        GlyphName = glyphName;
    }
}
