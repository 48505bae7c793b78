// Stand-in for UnityEngine.UI.Shadow and Outline (Unity UI): the effect's distance, kept as set.
// Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Shadow : UIBehaviour
    {
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Vector2 effectDistance
        {
            get => m_EffectDistance;
            set => m_EffectDistance = value;
        }
    }

    public class Outline : Shadow
    {
    }
}
