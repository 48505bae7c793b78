// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the current selection. Selecting an
// object sends IDeselectHandler to the one selected before and ISelectHandler to the new one.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem currentValue;
        private GameObject selected;
        private bool selecting;

        // The engine keeps the last enabled event system as the current one.
        public static EventSystem current => currentValue != null ? currentValue : null;

        public GameObject currentSelectedGameObject => selected != null ? selected : null;

        internal bool alreadySelecting => selecting;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == currentSelectedGameObject)
            {
                return;
            }
            selecting = true;
            try
            {
                var previous = currentSelectedGameObject;
                if (previous != null)
                {
                    // Handlers on disabled or inactive components run here too; Unity sends
                    // selection events only to behaviours that are active and enabled.
                    foreach (var handler in previous.GetComponents<IDeselectHandler>())
                    {
                        handler.OnDeselect(pointer);
                    }
                }
                this.selected = selected;
                if (selected != null)
                {
                    foreach (var handler in selected.GetComponents<ISelectHandler>())
                    {
                        handler.OnSelect(pointer);
                    }
                }
            }
            finally
            {
                selecting = false;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            currentValue = this;
        }

        protected override void OnDisable()
        {
            // Unity would fall back to another enabled event system; here current stays null.
            if (currentValue == this)
            {
                currentValue = null;
            }
            base.OnDisable();
        }
    }
}
