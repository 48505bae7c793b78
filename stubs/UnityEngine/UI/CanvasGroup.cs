// Stand-in for UnityEngine.CanvasGroup (Unity UI): alpha, interactable, blocksRaycasts and
// ignoreParentGroups, kept as set. A change is passed on to the UI components at and below it
// (UIBehaviour.OnCanvasGroupChanged), as in the engine.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha
        {
            get => m_Alpha;
            set => Change(ref m_Alpha, Mathf.Clamp01(value));
        }

        public bool interactable
        {
            get => m_Interactable;
            set => Change(ref m_Interactable, value);
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => Change(ref m_BlocksRaycasts, value);
        }

        public bool ignoreParentGroups
        {
            get => m_IgnoreParentGroups;
            set => Change(ref m_IgnoreParentGroups, value);
        }

        private void Change<T>(ref T field, T value)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (var behaviour in gameObject.GetComponentsInChildren<UIBehaviour>())
            {
                if (behaviour.isActiveAndEnabled)
                {
                    behaviour.NotifyCanvasGroupChanged();
                }
            }
        }
    }
}
