// Stand-in for UnityEngine.UI.Selectable (Unity UI): the interactable state (its own flag and the
// CanvasGroups above it) and selection through the EventSystem. Transitions are plain.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        // Interactable when its own flag is set and no enabled CanvasGroup on it or above it turns
        // interaction off.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            foreach (var group in GetComponentsInParent<CanvasGroup>(true))
            {
                if (group.enabled && !group.interactable)
                {
                    return false;
                }
            }
            return true;
        }

        // A press on a selectable selects it, as the engine's pointer input does.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable())
            {
                Select();
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void Select()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null || eventSystem.alreadySelecting)
            {
                return;
            }
            eventSystem.SetSelectedGameObject(gameObject);
        }
    }
}
