/*
 * Turns Unity's event-system pointer callbacks for this UI object into assignable delegates, and
 * keeps two flags, PointerInside and PointerDown, that other code can poll. Each handler updates
 * its flag first and then invokes the matching delegate, so a callback already sees the new state.
 * Down and up also raise parameterless left-button delegates when the left button caused the
 * event.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MibeNo
{

    /// <summary>
    /// Used for detecting if a pointer is inside a UI object and to invoke given events
    /// </summary>
    public class PointerEvents : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerMoveHandler
    {
        public Action<PointerEventData> OnClick { get; set; }
        public Action<PointerEventData> OnUp { get; set; }
        public Action<PointerEventData> OnDown { get; set; }
        public Action<PointerEventData> OnEnter { get; set; }
        public Action<PointerEventData> OnExit { get; set; }
        public Action<PointerEventData> OnMove { get; set; }


        /// <summary>
        /// Set on enter and cleared on exit; nothing else in this class changes it.
        /// </summary>
        public bool PointerInside { get; private set; }

        /// <summary>
        /// Tracks every button, not just the left one: a right press sets it and any later release
        /// delivered here clears it.
        /// </summary>
        public bool PointerDown { get; private set; }

        public Action OnLeftUp { get; set; }

        public Action OnLeftDown { get; set; }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke(eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            PointerDown = true;
            OnDown?.Invoke(eventData);
            // Only the left button reaches OnLeftDown, while OnDown above fires for every button.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                OnLeftDown?.Invoke();
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            PointerDown = false;
            OnUp?.Invoke(eventData);
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                OnLeftUp?.Invoke();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            PointerInside = true;
            OnEnter?.Invoke(eventData);
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            PointerInside = false;
            OnExit?.Invoke(eventData);
        }

        public void OnPointerMove(PointerEventData eventData)
        {
            OnMove?.Invoke(eventData);
        }
    }
}
