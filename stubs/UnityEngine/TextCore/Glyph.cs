// Stand-in for UnityEngine.TextCore (Unity engine's text core): a glyph's metrics, its rectangle
// in the atlas, and the glyph itself, as plain data.
using System;

namespace UnityEngine.TextCore
{
    [Serializable]
    public struct GlyphMetrics
    {
        [SerializeField] private float m_Width;
        [SerializeField] private float m_Height;
        [SerializeField] private float m_HorizontalBearingX;
        [SerializeField] private float m_HorizontalBearingY;
        [SerializeField] private float m_HorizontalAdvance;

        public GlyphMetrics(float width, float height, float bearingX, float bearingY, float advance)
        {
            m_Width = width;
            m_Height = height;
            m_HorizontalBearingX = bearingX;
            m_HorizontalBearingY = bearingY;
            m_HorizontalAdvance = advance;
        }

        public float width
        {
            get => m_Width;
            set => m_Width = value;
        }

        public float height
        {
            get => m_Height;
            set => m_Height = value;
        }

        public float horizontalBearingX
        {
            get => m_HorizontalBearingX;
            set => m_HorizontalBearingX = value;
        }

        public float horizontalBearingY
        {
            get => m_HorizontalBearingY;
            set => m_HorizontalBearingY = value;
        }

        public float horizontalAdvance
        {
            get => m_HorizontalAdvance;
            set => m_HorizontalAdvance = value;
        }
    }

    // The glyph's rectangle in its atlas texture, in whole pixels.
    [Serializable]
    public struct GlyphRect
    {
        /// <summary>
        /// Unlike Unity's GlyphRect, which exposes x, y, width and height as properties, this stub
        /// gives no way to read these values back once they are set.
        /// </summary>
        [SerializeField] private int m_X;
        [SerializeField] private int m_Y;
        [SerializeField] private int m_Width;
        [SerializeField] private int m_Height;

        public GlyphRect(int x, int y, int width, int height)
        {
            m_X = x;
            m_Y = y;
            m_Width = width;
            m_Height = height;
        }

        public GlyphRect(Rect rect) : this((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height)
        {
        }
    }

    [Serializable]
    public class Glyph
    {
        [SerializeField] private uint m_Index;
        [SerializeField] private GlyphMetrics m_Metrics;
        [SerializeField] private GlyphRect m_GlyphRect;
        [SerializeField] private float m_Scale = 1f;

        public uint index
        {
            get => m_Index;
            set => m_Index = value;
        }

        public GlyphMetrics metrics
        {
            get => m_Metrics;
            set => m_Metrics = value;
        }

        public GlyphRect glyphRect
        {
            get => m_GlyphRect;
            set => m_GlyphRect = value;
        }

        public float scale
        {
            get => m_Scale;
            set => m_Scale = value;
        }
    }
}
