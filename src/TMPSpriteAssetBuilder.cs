/*
 * Collects named sprites in insertion order for one TMP sprite asset, and sizes an RGBA32 texture
 * as a grid of 128 pixel cells, eight per row. The asset and texture are created on the first
 * AddSprite. Every add then recomputes the texture size and walks all sprites again.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using TMPro;
using UnityEngine;

public class TMPSpriteAssetBuilder
{
    private const int GlyphSize = 128;
    private const int GlyphsPerRow = 8;

    private readonly string spriteAssetName;

    private TMP_SpriteAsset spriteAsset;
    private Texture2D texture;

    private OrderedDictionary sprites = new OrderedDictionary();

    public TMPSpriteAssetBuilder(string spriteAssetName)
    {
        this.spriteAssetName = spriteAssetName;
    }

    public void AddSprite(string name, Sprite sprite)
    {
        if (spriteAsset == null)
        {
            spriteAsset = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
            spriteAsset.name = spriteAssetName;
            texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        }

        // Reusing a name replaces its sprite but keeps its original position, because
        // OrderedDictionary keeps insertion order.
        sprites[name] = sprite;

        AdjustTextureSize(sprites.Count);
        WriteSpritesToTexture();
    }

    public bool ContainsSprite(string name)
    {
        return sprites.Contains(name);
    }

    private void AdjustTextureSize(int glyphCount)
    {
        var glyphsPerRow = GlyphsPerRow;

        // Adding GlyphsPerRow - 1 before the integer division rounds the row count up, so for
        // example 5 glyphs give 1 row and a partly filled texture.
        var rowCount = (glyphCount + GlyphsPerRow - 1) / GlyphsPerRow;

        // The width is fixed at eight cells, or 1024 pixels, and only the height grows. For
        // example, 9 glyphs give 2 rows and a height of 256 pixels.
        var width = glyphsPerRow * GlyphSize;
        var height = rowCount * GlyphSize;

        // An unchanged size returns early, so the texture is reinitialized only when the row count
        // changes.
        if (texture.width == width && texture.height == height)
        {
            return;
        }

        texture.Reinitialize(width, height);
    }

    private void WriteSpritesToTexture()
    {
        for (var spriteIndex = 0; spriteIndex < sprites.Count; spriteIndex++)
        {
            var x = spriteIndex;
            var y = spriteIndex / GlyphsPerRow;

            // The integer index reads entries by position, in insertion order.
            var sprite = (Sprite)sprites[spriteIndex];
            var colors = sprite.texture.GetPixels(
                (int)sprite.rect.x,
                (int)sprite.rect.y,
                (int)sprite.rect.width,
                (int)sprite.rect.height);
            throw new NotImplementedException("Sprites should be resized to GlyphSize x GlyphSize");
        }
    }
}
