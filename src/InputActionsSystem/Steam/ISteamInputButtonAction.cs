/*
 * Combines a Steam input action with button input, and adds a late update plus sprite and glyph
 * accessors.
 */
using UnityEngine;

namespace InputActionsSystem.Steam
{
    public interface ISteamInputButtonAction : ISteamInputAction, IButtonInput
    {
        void LateUpdate();
        Sprite GetSprite();
        SpriteAssetGlyphData GetSpriteAssetGlyphData();
    }
}
