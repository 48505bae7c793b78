// Stand-in for UnityEngine.UI.Scrollbar (Unity UI): a value between 0 and 1 and its direction,
// kept as set. Nothing scrolls with it here.
namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight,
            TopToBottom = 3
        }

        [SerializeField] private Direction m_Direction;
        [SerializeField] private float m_Value;

        public Direction direction
        {
            get => m_Direction;
            set => m_Direction = value;
        }

        public float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp01(value);
        }
    }
}
