// Stand-in for UnityEngine.UI.Toggle (Unity UI): isOn raises onValueChanged when it changes; a
// left click or a submit on an active, interactable toggle flips it.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Keeps isOn with no ToggleGroup and no graphic. Unlike Unity's Toggle, turning one on here
    /// turns no other group member off and shows or hides no checkmark.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                InternalToggle();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();

        private void InternalToggle()
        {
            if (IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_IsOn);
            }
        }
    }
}
