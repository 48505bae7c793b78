// Stand-in for UnityEngine.UI.AspectRatioFitter (Unity UI): holds the aspect ratio it keeps; no
// layout is computed here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class AspectRatioFitter : UIBehaviour
    {
        [SerializeField] private float m_AspectRatio = 1f;

        public float aspectRatio
        {
            get => m_AspectRatio;
            set => m_AspectRatio = value;
        }
    }
}
