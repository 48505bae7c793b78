/*
 * A list row for a song that ships with the game, showing its localized bonus-track label, asset
 * name and BPM. It behaves like the other song rows: ShowState swaps the selected and hover
 * backgrounds and raises OnSelected on entering the selected look, and a second click within 0.25
 * s raises OnClicked. The label is filled in Start and rebuilt whenever the localized string
 * updates.
 */
using BeatAnalysis;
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
    public class BuiltInSongRow : MonoBehaviour, IButton, IPointerClickHandler
    {
        #region Events

        public event Action OnClicked;
        public event Action OnSelected;
        public event Action OnDeleteRequested;
        public event Action OnEditRequested;

        #endregion

        #region Serialized

        [SerializeField] private TextMeshProUGUI songName;
        [SerializeField] private TextMeshProUGUI bpm;

        [Space]
        [SerializeField] private Image selectedStateBackground;
        [SerializeField] private Image hoveredStateBackground;

        [SerializeField] private LocalizedString bonusTrackLString;

        [Space]
        [SerializeField] private SegmentedSong song;

        #endregion

        #region Runtime

        private float lastClickTime;
        private bool selected;

        public SegmentedSong Song => song;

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

        private void Start()
        {
            UpdateDisplay();
            // Added at runtime rather than serialized, so each row gets its own listener bound to
            // bonusTrackLString. Its update event fires when the string resolves or the locale
            // changes.
            LocalizeStringEvent localizeStringEvent =
                gameObject.AddComponent<LocalizeStringEvent>();
            localizeStringEvent.StringReference = bonusTrackLString;
            localizeStringEvent.OnUpdateString.AddListener(_ => UpdateDisplay());
        }

        /// <summary>
        /// Refreshes the labels in the Editor whenever a serialized field changes, so the Inspector
        /// preview matches the assigned song.
        /// </summary>
        private void OnValidate()
        {
            UpdateDisplay();
        }

        #endregion

        private void UpdateDisplay()
        {
            // Rows with no song keep whatever text the prefab has.
            if (song == null)
            {
                return;
            }

            // Gives "<bonus label> - <asset name>". If the localized string is unassigned, the ?.
            // yields null and the text starts with " - ".
            songName.text = bonusTrackLString?.GetLocalizedString() + " - " + song.name;
            // Two decimals, e.g. a BPM of 128 shows as "BPM: 128.00".
            bpm.text = $"BPM: {song.BPM:0.00}";
        }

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
        /// Maps Hovered and Pressed to the hover look, Regular, NotHovered and NotSelected to the
        /// plain look, and Selected to the selected look.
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
            // Only the second of two clicks under 0.25 s apart raises OnClicked. lastClickTime is
            // not updated on that click, so the gap is measured from the first click.
            if (Time.time - lastClickTime < 0.25f)
            {
                OnClicked?.Invoke();
                return;
            }

            lastClickTime = Time.time;
        }
    }
}
