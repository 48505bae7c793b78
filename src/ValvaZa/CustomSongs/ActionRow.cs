/*
 * A clickable list row that turns IButton states and pointer clicks into visuals and events.
 * ShowState, driven by the IButton caller, toggles two background images and raises OnSelected
 * only when the row enters the selected look. OnPointerClick raises OnClicked only for the second
 * of two clicks close together.
 */
using System;
using MibeNo;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace ValvaZa.CustomSongs
{
    public class ActionRow : MonoBehaviour, IButton, IPointerClickHandler
    {
        #region Events

        public event Action OnClicked;
        public event Action OnSelected;

        #endregion

        [SerializeField] private Image selectedStateBackground;
        [SerializeField] private Image hoveredStateBackground;

        /// <summary>
        /// Time of the last click that did not complete a double click; OnPointerClick measures the
        /// next click against it.
        /// </summary>
        private float lastClickTime;

        #region Runtime

        /// <summary>
        /// Cleared by SetRegular and SetHovered, so OnSelected fires once each time the row enters
        /// the selected look, not on every repeated Selected state.
        /// </summary>
        private bool selected;

        #endregion

        #region Properties

        public bool Interactable => true;
        public PointerEvents PointerEvents { get; private set; }

        #endregion

        #region MonoBehaviour

        private void Awake()
        {
            PointerEvents = gameObject.GetOrAddComponent<PointerEvents>();
        }

        #endregion

        #region IButton implementation

        public void NotifyClicked()
        {
        }

        private void SetRegular()
        {
            selected = false;
            selectedStateBackground.gameObject.SetActive(false);
            hoveredStateBackground.gameObject.SetActive(false);
        }

        private void SetHovered()
        {
            selected = false;
            selectedStateBackground.gameObject.SetActive(false);
            hoveredStateBackground.gameObject.SetActive(true);
        }

        private void SetSelected()
        {
            if (selected)
            {
                return;
            }

            selected = true;
            selectedStateBackground.gameObject.SetActive(true);
            hoveredStateBackground.gameObject.SetActive(false);
            OnSelected?.Invoke();
        }

        /// <summary>
        /// Hovered and Pressed both show the hover background; Regular, NotHovered and NotSelected
        /// show neither; a value not listed here changes nothing.
        /// </summary>
        public void ShowState(IButton.State state)
        {
            switch (state)
            {
                case IButton.State.Regular:
                    SetRegular();
                    return;
                case IButton.State.Hovered:
                    SetHovered();
                    return;
                case IButton.State.NotHovered:
                    SetRegular();
                    return;
                case IButton.State.Pressed:
                    SetHovered();
                    return;
                case IButton.State.Selected:
                    SetSelected();
                    return;
                case IButton.State.NotSelected:
                    SetRegular();
                    return;
            }
        }

        #endregion

        public void OnPointerClick(PointerEventData eventData)
        {
            // Example: clicks at 1.00 s and 1.20 s are 0.20 apart, so the second raises OnClicked.
            // lastClickTime stays 1.00, so a click at 1.40 s is 0.40 later and only records the
            // new time.
            if (Time.time - lastClickTime < 0.25f)
            {
                OnClicked?.Invoke();
                return;
            }

            lastClickTime = Time.time;
        }
    }
}
