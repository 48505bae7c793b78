// Stand-in for UnityEngine.UI.RawImage (Unity UI): a texture, kept as set, and sizing to it.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set => m_Texture = value;
        }

        // Sizes the rectangle to the part of the texture shown (anchors brought together).
        public void SetNativeSize()
        {
            if (m_Texture == null)
            {
                return;
            }
            var rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(Mathf.Round(m_Texture.width * m_UVRect.width), Mathf.Round(m_Texture.height * m_UVRect.height));
        }
    }
}
