/*
 * A list row bound at runtime to a user-added song, showing its name and BPM and keeping the label
 * current through the song's OnBpmChanged event. Its edit and delete buttons are relayed as
 * OnEditRequested and OnDeleteRequested, and SelectEdit and SelectDelete reach those buttons
 * directly. Selection visuals and the 0.25 s double click that raises OnClicked work as in the
 * other song rows.
 */
using System;
using MibeNo;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValvaZa.CustomSongs
{
    public class CustomSongRow : MonoBehaviour, IButton, IPointerClickHandler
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

        [SerializeField] private FloatingButton editBtn;
        [SerializeField] private FloatingButton deleteBtn;

        [Space]
        [SerializeField] private Image selectedStateBackground;
        [SerializeField] private Image hoveredStateBackground;

        #endregion

        #region Runtime

        /// <summary>
        /// Set only by BindCustomSong; until the first bind it is null and UpdateDisplay does
        /// nothing.
        /// </summary>
        private CustomSongData song;

        private float lastClickTime;

        #endregion

        #region Runtime

        private bool selected;

        public CustomSongData Song => song;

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
            // The buttons' clicks become the row's request events; the row itself neither deletes
            // nor edits anything.
            deleteBtn.OnClicked += () =>
            {
                OnDeleteRequested?.Invoke();
            };

            editBtn.OnClicked += () =>
            {
                OnEditRequested?.Invoke();
            };
        }

        private void OnDestroy()
        {
            // Detaches from the bound song so its later BPM changes don't call UpdateDisplay on a
            // destroyed row.
            if (song != null)
            {
                song.OnBpmChanged -= Song_OnBpmChanged;
            }
        }

        #endregion

        /// <summary>
        /// Moves the BPM subscription from the previous song to the new one before refreshing.
        /// Rebinding the same song unsubscribes and resubscribes, leaving exactly one handler.
        /// </summary>
        public void BindCustomSong(CustomSongData song)
        {
            if (this.song != null)
            {
                this.song.OnBpmChanged -= Song_OnBpmChanged;
            }
            
            this.song = song;
            song.OnBpmChanged += Song_OnBpmChanged;
            UpdateDisplay();
        }

        private void Song_OnBpmChanged()
        {
            UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            if (song == null)
            {
                return;
            }
            
            songName.text = song.Name;
            // Two decimals, e.g. 95.5 becomes "BPM: 95.50".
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
        /// Hovered and Pressed give the hover look; Regular, NotHovered and NotSelected the plain
        /// look; Selected the selected look, raising OnSelected only on entry.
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
            // Example: clicks at 2.00 s and 2.10 s raise OnClicked, and lastClickTime stays 2.00.
            // A click at 2.50 s is 0.50 later and only records the new time.
            if (Time.time - lastClickTime < 0.25f)
            {
                OnClicked?.Invoke();
                return;
            }

            lastClickTime = Time.time;
        }

        public void SelectEdit()
        {
            // Lets a caller trigger the edit button from code instead of a pointer click.
            editBtn.NotifyClicked();
        }

        public void SelectDelete()
        {
            deleteBtn.NotifyClicked();
        }
    }
}
