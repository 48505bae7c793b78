// Stand-in for UnityEngine.UI.RectMask2D (Unity UI): a component that clips its children to its
// rectangle less its padding (left, bottom, right, top), kept as set; nothing is drawn here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        [SerializeField] private Vector4 m_Padding;

        public Vector4 padding
        {
            get => m_Padding;
            set => m_Padding = value;
        }

        public RectTransform rectTransform => (RectTransform)transform;
    }
}
