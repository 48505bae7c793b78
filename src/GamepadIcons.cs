/*
 * Points every GlyphData held by this asset, whether reached through a property or through an
 * instance field of any visibility, at one TMP sprite asset. The loops change the fetched
 * GlyphData objects in place, so the new sprite asset lands on the objects the asset holds.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Utility;

public class GamepadIcons : ScriptableObject
{
    public void SetSpriteAssetToAll(TMP_SpriteAsset spriteAsset)
    {
        var properties = ReflectionUtility.GetPropertiesOfType<GlyphData>(this);
        foreach (var glyphData in properties)
        {
            glyphData.spriteAsset = spriteAsset;
        }

        var mappedFields = this.GetType()
            .GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
            .Where((x) => x.FieldType == typeof(GlyphData))
            .Select((x) => (GlyphData)x.GetValue(this))
            .ToArray();
        foreach (var glyphData in mappedFields)
        {
            glyphData.spriteAsset = spriteAsset;
        }
    }
}
