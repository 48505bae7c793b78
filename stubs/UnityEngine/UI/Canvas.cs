// Stand-in for UnityEngine.Canvas (Unity UI): its render mode and scale factor, kept as set
// (the scale factor is 1 until a CanvasScaler or the game sets it). Nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        WorldSpace = 2
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Camera m_Camera;

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set => m_RenderMode = value;
        }

        public Camera worldCamera
        {
            get => m_Camera;
            set => m_Camera = value;
        }

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set => m_ScaleFactor = value > 0f ? value : m_ScaleFactor;
        }
    }
}
