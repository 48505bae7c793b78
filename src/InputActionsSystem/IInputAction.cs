/*
 * Declares an input action identified by an ID that supplies a sprite, glyph data and display
 * text.
 */
using UnityEngine;

namespace InputActionsSystem
{
    public interface IInputAction
    {
        string ActionID { get; }
        Sprite GetSprite();
        SpriteAssetGlyphData GetSpriteAssetGlyphData();
        string GetDisplayString();
    }
}
