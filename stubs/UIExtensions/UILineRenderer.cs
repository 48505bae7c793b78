// Stand-in for UnityEngine.UI.Extensions.UILineRenderer (Unity UI Extensions): a UI graphic that
// holds the points of its line, kept as set. Nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField] private Vector2[] m_points = new Vector2[0];

        public Vector2[] Points
        {
            get => m_points;
            set => m_points = value ?? new Vector2[0];
        }
    }
}
