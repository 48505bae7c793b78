/*
 * Writes a sprite's texture and UV rectangle into a material's Base_Map and _UVRect properties.
 */
using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class RaceMoveIndicatorUtils
    {
        public static void AssignSpriteToMaterial(Material material, Sprite sprite)
        {
            // Passes the sprite's whole texture along with the rect SpriteUtils gives for its
            // region.
            AssignTextureToMaterial(material, sprite.texture, SpriteUtils.GetUVRect(sprite));
        }
        public static void AssignTextureToMaterial(Material material, Texture2D texture, Vector4 uvRect)
        {
            material.SetTexture("Base_Map", texture);
            material.SetVector("_UVRect", uvRect);
        }
    }
}
