/*
 * Builds a separate TMP sprite asset for each sprite it is given, cloned from a template, so a
 * single sprite can appear in rich text. Each asset holds one glyph and one character, gets a
 * material on the TextMeshPro sprite shader, and is registered with MaterialReferenceManager. Call
 * CreateGlyph once per sprite, guarded by GlyphExists, before GetGlyphData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;
using Object = UnityEngine.Object;

public class RuntimeSpriteAssetGenerator
{
    private readonly TMP_SpriteAsset spriteAssetTemplate;
    private readonly Dictionary<Sprite, TMP_SpriteAsset> runtimeSpriteAssets = new Dictionary<Sprite, TMP_SpriteAsset>();

    public RuntimeSpriteAssetGenerator(TMP_SpriteAsset spriteAssetTemplate)
    {
        this.spriteAssetTemplate = spriteAssetTemplate;
    }

    public void CreateGlyph(Sprite sprite, float scale = 1f, GlyphMetrics? metrics = null)
    {
        var spriteAsset = Object.Instantiate(spriteAssetTemplate);
        spriteAsset.name = sprite.name;
        // The hash comes from the name, so two sprites with the same name give assets with the
        // same hash.
        spriteAsset.hashCode = TMP_TextUtilities.GetSimpleHashCode(spriteAsset.name);
        spriteAsset.spriteSheet = sprite.texture;
        AddSpriteToSpriteAsset(spriteAsset, sprite, scale, metrics);

        var material = new Material(Shader.Find("TextMeshPro/Sprite"));
        material.SetTexture(ShaderUtilities.ID_MainTex, spriteAsset.spriteSheet);
        spriteAsset.material = material;

        spriteAsset.UpdateLookupTables();
        MaterialReferenceManager.AddSpriteAsset(spriteAsset);

        // Dictionary.Add throws if this sprite already has an asset.
        runtimeSpriteAssets.Add(sprite, spriteAsset);
    }

    private static void AddSpriteToSpriteAsset(TMP_SpriteAsset spriteAsset, Sprite sprite, float scale, GlyphMetrics? metrics)
    {
        var newGlyph = new TMP_SpriteGlyph();
        newGlyph.index = 0;
        // Without metrics, they come from the sprite. For example, a 64 by 64 sprite with pivot
        // (32, 32) gets bearing X -32, bearing Y 32 and advance 64, which puts the pivot on the
        // baseline origin.
        newGlyph.metrics = metrics ?? new GlyphMetrics(
            sprite.rect.width,
            sprite.rect.height,
            -sprite.pivot.x,
            sprite.rect.height - sprite.pivot.y,
            sprite.rect.width);
        newGlyph.glyphRect = new GlyphRect(sprite.rect);
        newGlyph.scale = scale;
        newGlyph.sprite=sprite;

        spriteAsset.spriteGlyphTable.Add(newGlyph);

        // The character gets the fixed code 0xFFFE and carries the sprite's name, which
        // GetGlyphData reads back from the first character.
        var newCharacter = new TMP_SpriteCharacter(0xFFFE, newGlyph);
        newCharacter.name = sprite.name;
        newCharacter.scale = 1.0f;

        spriteAsset.spriteCharacterTable.Add(newCharacter);
    }

    public bool GlyphExists(Sprite sprite)
    {
        return runtimeSpriteAssets.ContainsKey(sprite);
    }

    public SpriteAssetGlyphData GetGlyphData(Sprite sprite)
    {
        // Throws KeyNotFoundException if CreateGlyph has not run for this sprite.
        var spriteAsset = runtimeSpriteAssets[sprite];
        return new SpriteAssetGlyphData(spriteAsset, spriteAsset.spriteCharacterTable.First().name);
    }
}
