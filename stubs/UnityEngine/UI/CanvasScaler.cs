// Stand-in for UnityEngine.UI.CanvasScaler (Unity UI): gives its canvas a scale factor, when enabled,
// when a setting changes and every frame: its own scaleFactor in the constant pixel size mode, the
// screen's size against referenceResolution (matched by width, height, a blend of the two, expand
// or shrink) in the scale-with-screen-size mode.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Unity also has a constant physical size mode; this stub has only these two.
        /// </summary>
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            Expand,
            Shrink
        }

        [SerializeField] private ScaleMode m_UiScaleMode;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] private float m_MatchWidthOrHeight;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        public ScaleMode uiScaleMode
        {
            get => m_UiScaleMode;
            set
            {
                m_UiScaleMode = value;
                Apply();
            }
        }

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set
            {
                m_ScaleFactor = Mathf.Max(0.01f, value);
                Apply();
            }
        }

        public ScreenMatchMode screenMatchMode
        {
            get => m_ScreenMatchMode;
            set
            {
                m_ScreenMatchMode = value;
                Apply();
            }
        }

        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set
            {
                m_ReferenceResolution = value;
                Apply();
            }
        }

        public float matchWidthOrHeight
        {
            get => m_MatchWidthOrHeight;
            set
            {
                m_MatchWidthOrHeight = value;
                Apply();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Apply();
        }

        private void Update() => Apply();

        private void Apply()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            var canvas = GetComponent<Canvas>();
            // Unlike Unity, which sets a world-space canvas's scale factor from its dynamic pixels
            // per unit, this stub leaves a world-space canvas's scale factor as it is.
            if (canvas == null || canvas.renderMode == RenderMode.WorldSpace)
            {
                return;
            }
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize:
                    canvas.scaleFactor = m_ScaleFactor;
                    break;
                case ScaleMode.ScaleWithScreenSize:
                    canvas.scaleFactor = ScreenSizeScale();
                    break;
            }
        }

        private float ScreenSizeScale()
        {
            if (m_ReferenceResolution.x <= 0f || m_ReferenceResolution.y <= 0f)
            {
                return 1f;
            }
            var widthRatio = Screen.width / m_ReferenceResolution.x;
            var heightRatio = Screen.height / m_ReferenceResolution.y;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(widthRatio, heightRatio);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(widthRatio, heightRatio);
                default:
                    // Blends the two ratios on a log scale, so 0.5 sits halfway between them in
                    // doublings.
                    var log = Mathf.Lerp(Mathf.Log(widthRatio, 2f), Mathf.Log(heightRatio, 2f), m_MatchWidthOrHeight);
                    return Mathf.Pow(2f, log);
            }
        }
    }
}
