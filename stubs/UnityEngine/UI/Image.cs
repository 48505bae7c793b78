// Stand-in for UnityEngine.UI.Image (Unity UI): a sprite with its draw type and fill, kept as set.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        /// <summary>
        /// Unity's Tiled type is missing here.
        /// </summary>
        public enum Type
        {
            Simple,
            Sliced,
            Filled = 3
        }

        /// <summary>
        /// Unity divides by the canvas's referencePixelsPerUnit, which can differ from 100; this
        /// stub always uses 100.
        /// </summary>
        private const float ReferencePixelsPerUnit = 100f;

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private float m_PixelsPerUnitMultiplier = 1f;
        private Sprite overrideSpriteValue;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Sprite overrideSprite
        {
            get => overrideSpriteValue != null ? overrideSpriteValue : sprite;
            set => overrideSpriteValue = value;
        }

        public Type type
        {
            get => m_Type;
            set => m_Type = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public float pixelsPerUnitMultiplier
        {
            get => m_PixelsPerUnitMultiplier;
            set => m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value);
        }

        // The sprite's pixels per unit over the canvas's reference pixels per unit (100).
        public float pixelsPerUnit
        {
            get
            {
                var sprite = overrideSprite;
                return (sprite != null ? sprite.pixelsPerUnit : ReferencePixelsPerUnit) / ReferencePixelsPerUnit;
            }
        }
    }
}
