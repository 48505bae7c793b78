// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (Unity UI): a UI element's colour,
// material and raycast target, kept as set. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_RaycastTarget = true;
        private static Material defaultGraphicMaterial;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        // The material set on it, else the engine's shared default UI material.
        public virtual Material material
        {
            get
            {
                if (m_Material != null)
                {
                    return m_Material;
                }
                if (defaultGraphicMaterial == null)
                {
                    defaultGraphicMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                }
                return defaultGraphicMaterial;
            }
            set => m_Material = value;
        }

        public virtual Material materialForRendering => material;

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => (RectTransform)transform;

        // Fades the drawn alpha (the canvas renderer's, not color); nothing is drawn, so nothing
        // changes.
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
        }

        // Nothing is drawn, so there is nothing to rebuild.
        public virtual void SetAllDirty()
        {
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
