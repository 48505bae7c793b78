// Stand-in for TMPro.MaterialReferenceManager (TextMeshPro): the registry of sprite assets by
// name hash, through which text finds a sprite asset that was not assigned to it.
using System.Collections.Generic;

namespace TMPro
{
    public class MaterialReferenceManager
    {
        private static readonly Dictionary<int, TMP_SpriteAsset> SpriteAssets = new Dictionary<int, TMP_SpriteAsset>();

        public static void AddSpriteAsset(TMP_SpriteAsset spriteAsset)
        {
            if (spriteAsset != null && !SpriteAssets.ContainsKey(spriteAsset.hashCode))
            {
                SpriteAssets.Add(spriteAsset.hashCode, spriteAsset);
            }
        }

        internal static bool TryGetSpriteAsset(int hashCode, out TMP_SpriteAsset spriteAsset)
        {
            return SpriteAssets.TryGetValue(hashCode, out spriteAsset) && spriteAsset != null;
        }
    }
}
