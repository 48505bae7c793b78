// Stand-in for UnityEngine.EventSystems.UIBehaviour (Unity UI): the base of the UI components, with
// the engine's messages as protected virtual methods that subclasses override.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;

        // Sent by a CanvasGroup on this object or above it when one of its settings changes.
        protected virtual void OnCanvasGroupChanged()
        {
        }

        internal void NotifyCanvasGroupChanged() => OnCanvasGroupChanged();
    }
}
