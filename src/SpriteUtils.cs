using UnityEngine;

public static class SpriteUtils
{
    /// <summary>
    /// Where the sprite sits in its texture, in UV units: x and y are the lower-left corner, z
    /// and w the width and height. A sprite filling its whole texture gives (0, 0, 1, 1).
    /// </summary>
    public static Vector4 GetUVRect(Sprite sprite)
    {
        Rect rect = sprite.textureRect;
        float width = sprite.texture.width;
        float height = sprite.texture.height;

        return new Vector4(rect.x / width, rect.y / height, rect.width / width, rect.height / height);
    }
}
