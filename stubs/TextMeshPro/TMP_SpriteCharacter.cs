// Stand-in for TMPro.TMP_SpriteGlyph and TMPro.TMP_SpriteCharacter (TextMeshPro): a sprite's glyph
// and the named character that shows it.
using System;
using UnityEngine;
using UnityEngine.TextCore;

namespace TMPro
{
    [Serializable]
    public class TMP_SpriteGlyph : Glyph
    {
        public Sprite sprite;
    }

    [Serializable]
    public class TMP_SpriteCharacter
    {
        [SerializeField] private uint m_Unicode;
        [SerializeField] private uint m_GlyphIndex;
        [SerializeField] private float m_Scale = 1f;
        [SerializeField] private string m_Name = "";
        [NonSerialized] private TMP_SpriteGlyph m_Glyph;

        private TMP_SpriteCharacter()
        {
        }

        public TMP_SpriteCharacter(uint unicode, TMP_SpriteGlyph glyph)
        {
            m_Unicode = unicode;
            this.glyph = glyph;
        }

        public string name
        {
            get => m_Name;
            // No name hash is kept here, unlike TextMeshPro, which updates one.
            set => m_Name = value;
        }

        public float scale
        {
            get => m_Scale;
            set => m_Scale = value;
        }

        internal uint glyphIndex => m_GlyphIndex;

        // Set with the character, or linked from glyphIndex by TMP_SpriteAsset.UpdateLookupTables.
        internal TMP_SpriteGlyph glyph
        {
            get => m_Glyph;
            set
            {
                m_Glyph = value;
                if (value != null)
                {
                    m_GlyphIndex = value.index;
                }
            }
        }
    }
}
