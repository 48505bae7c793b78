// Stand-in for UnityEngine.UI.Extensions.UIFlippable (Unity UI Extensions): whether the graphic on
// the same object is mirrored horizontally and vertically, kept as set. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(RectTransform))]
    public class UIFlippable : UIBehaviour
    {
        [SerializeField] private bool m_Horizontal;
        [SerializeField] private bool m_Vertical;

        public bool horizontal
        {
            get => m_Horizontal;
            set => m_Horizontal = value;
        }

        public bool vertical
        {
            get => m_Vertical;
            set => m_Vertical = value;
        }
    }
}
