// Stand-in for TMPro.TMP_Asset and TMP_SpriteAsset (TextMeshPro): a sprite sheet with its glyph and
// character tables. UpdateLookupTables links each character to its glyph by glyph index.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
        public int hashCode;
        public Material material;
    }

    public class TMP_SpriteAsset : TMP_Asset
    {
        public Texture spriteSheet;
        [SerializeField] private List<TMP_SpriteCharacter> m_SpriteCharacterTable = new List<TMP_SpriteCharacter>();
        [SerializeField] private List<TMP_SpriteGlyph> m_SpriteGlyphTable = new List<TMP_SpriteGlyph>();

        public List<TMP_SpriteCharacter> spriteCharacterTable => m_SpriteCharacterTable;

        public List<TMP_SpriteGlyph> spriteGlyphTable => m_SpriteGlyphTable;

        public void UpdateLookupTables()
        {
            var glyphs = new Dictionary<uint, TMP_SpriteGlyph>();
            foreach (var glyph in m_SpriteGlyphTable)
            {
                glyphs[glyph.index] = glyph;
            }
            foreach (var character in m_SpriteCharacterTable)
            {
                if (glyphs.TryGetValue(character.glyphIndex, out var glyph))
                {
                    character.glyph = glyph;
                }
            }
        }
    }
}
