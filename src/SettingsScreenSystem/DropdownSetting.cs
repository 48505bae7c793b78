/*
 * Generic settings-screen dropdown that maps each TMP_Dropdown entry to a typed TData value.
 * Callers pass options and getter/setter delegates through Initialize or SetOptions.
 * RefreshOptions rebuilds the visible captions in the same order as options, so dropdown.value
 * also works as an index into options. A pick is either written through setCurrentData at once or,
 * when requireApply is set, held for the SettingsContext to Apply, Revert or check with HasChanged
 * against the value captured by SaveInitialState. While the list is open, screen navigation is
 * paused and the global up, down and select inputs drive the list.
 */
using System;
using System.Linq;
using InputActionsSystem;
using MibeNo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace SettingsScreenSystem
{
    public class DropdownSetting<TData> : MonoBehaviour, IButton, IAppliedSetting, IHideableSetting
    {
        [SerializeField] private TMP_Dropdown dropdown;
        [SerializeField] private PointerEvents pointerEvents;
        [SerializeField] private bool requireApply;
        [SerializeField] private SettingsNavigation settingsNavigation;
        [SerializeField] private SettingsHighlightController settingsHighlightController;
        [SerializeField] private SettingsScreen settingsScreen;

        /// <summary>
        /// Parallel to dropdown.options: entry i holds the data behind caption i, as built by
        /// RefreshOptions.
        /// </summary>
        private Option[] options;
        private Func<TData> getCurrentData;
        private Action<TData> setCurrentData;
        /// <summary>
        /// Optional comparer used by DatasEqual; when it is null, object.Equals decides.
        /// </summary>
        private Func<TData, TData, bool> customDatasEqual;
        /// <summary>
        /// Snapshot taken by SaveInitialState or RestoreDefault; HasChanged compares against it and
        /// Revert writes it back.
        /// </summary>
        private TData initialData;
        private Optional<TData> defaultData;

        private BasicSettingImplementation basicSettingImplementation;
        /// <summary>
        /// Colors read from the template in Awake and restored when SetItemsTextColorOverride
        /// receives null.
        /// </summary>
        private Color initialItemsColor;
        private Color initialCaptionColor;

        /// <summary>
        /// Works only after options are set and the list is populated, because dropdown.value
        /// indexes straight into options.
        /// </summary>
        public TData SelectedData => options[dropdown.value].Data;
        public Color DefaultItemTextColor => initialItemsColor;

        public Action<TData> OnChanged { get; set; }
        private Action OnChangedNoArgs { get; set; }
        /// <summary>
        /// The untyped ISetting event is backed by a separate delegate, so listeners that take no
        /// TData argument still hear every change raised by NotifyChanged.
        /// </summary>
        event Action ISetting.OnChanged
        {
            add => OnChangedNoArgs += value;
            remove => OnChangedNoArgs -= value;
        }

        public bool Interactable => true;
        public PointerEvents PointerEvents => pointerEvents;

        private void Awake()
        {
            // The cast requires this component to sit on a UI object with a RectTransform.
            RectTransform button = (RectTransform) transform;

            basicSettingImplementation = new BasicSettingImplementation(settingsHighlightController, button);

            initialItemsColor = dropdown.itemText.color;
            initialCaptionColor = dropdown.captionText.color;
        }

        private void Start()
        {
            // Captions are read again from their LocalizedString whenever the active language
            // changes.
            LocalizationSettings.SelectedLocaleChanged += LocalizationSettings_SelectedLocaleChanged;
        }

        private void OnDestroy()
        {
            // Removes the global input handlers that Init attached, so a destroyed dropdown stops
            // reacting to them.
            Singleton<InputManager>.GetInstance().ActionsHandler.UI_Up.Performed -= NavigateUp_performed;
            Singleton<InputManager>.GetInstance().ActionsHandler.UI_Down.Performed -= NavigateDown_performed;
            Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select.Performed -= Select_performed;
            LocalizationSettings.SelectedLocaleChanged -= LocalizationSettings_SelectedLocaleChanged;
        }

        /// <summary>
        /// Triggered when the currently selected language is changed.
        /// </summary>
        private void LocalizationSettings_SelectedLocaleChanged(Locale obj)
        {
            RefreshOptions();
        }

        public void SetOptions(Option[] options)
        {
            this.options = options;
            RefreshOptions();
        }

        public void RefreshOptions()
        {
            if (options == null)
                return;

            // Each caption prefers the localized text and falls back to DisplayString. An Option
            // built with a plain string has a null LocalizedDisplayString, so the ?. and ?? chain
            // ends on DisplayString.
            dropdown.options = options
                .Select(x => new TMP_Dropdown.OptionData(x.LocalizedDisplayString?.GetLocalizedString() ?? x.DisplayString))
                .ToList();
        }

        public void Init(SettingsContext settingsContext)
        {
            settingsNavigation = GetComponentInParent<SettingsNavigation>(true);
            // Built-in navigation is off because NavigateUp, NavigateDown and Select_performed
            // move through the list from the shared input actions.
            dropdown.UseBuiltInNavigation = false;

            RefreshOptions();

            dropdown.onValueChanged.AddListener((optionIndex) =>
            {
                // Without requireApply the pick is stored at once; with it, only listeners hear
                // about the pick until Apply runs.
                if (!requireApply)
                    setCurrentData(SelectedData);

                NotifyChanged(options[optionIndex].Data);
            });

            dropdown.OnShow += () =>
            {
                // While the list is open it owns input. Navigation pauses, the back action is
                // routed to Back so that it closes the list first, and the ScrollRect layout is
                // rebuilt so the newly shown items are sized.
                settingsNavigation.Pause();
                settingsScreen.RegisterBackOverride(this);

                ScrollRect scrollRect = dropdown.GetComponentInChildren<ScrollRect>();

                CanvasUpdateRegistry.RegisterCanvasElementForLayoutRebuild(scrollRect);
                LayoutRebuilder.MarkLayoutForRebuild(scrollRect.GetComponent<RectTransform>());
            };

            dropdown.OnHide += () =>
            {
                settingsNavigation.Unpause();
                settingsScreen.UnregisterBackOverride(this);
                // Clearing the selection keeps the closed dropdown from staying focused in the
                // EventSystem.
                EventSystem.current.SetSelectedGameObject(null);
            };

            // Only deferred dropdowns join the context's apply and revert cycle.
            if (requireApply)
                settingsContext.RegisterAppliedSetting(this);

            // These actions are global, so the handlers below check IsExpanded and do nothing
            // while the list is closed.
            Singleton<InputManager>.GetInstance().ActionsHandler.UI_Up.Performed += NavigateUp_performed;
            Singleton<InputManager>.GetInstance().ActionsHandler.UI_Down.Performed += NavigateDown_performed;
            Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select.Performed += Select_performed;
        }

        private void NotifyChanged(TData newValue)
        {
            OnChanged?.Invoke(newValue);
            OnChangedNoArgs?.Invoke();
        }

        private void NavigateUp_performed(ButtonInputContext ctx)
        {
            if (dropdown.IsExpanded)
            {
                dropdown.SelectPrevious();
            }
        }

        private void NavigateDown_performed(ButtonInputContext ctx)
        {
            if (dropdown.IsExpanded)
            {
                dropdown.SelectNext();
            }
        }

        private void Select_performed(ButtonInputContext ctx)
        {
            if (dropdown.IsExpanded)
            {
                dropdown.ConfirmSelected();
            }
        }

        /// <summary>
        /// Stores the data and delegates without touching the visible list. Captions appear when
        /// Init, RefreshOptions or SetOptions runs.
        /// </summary>
        public void Initialize(Option[] options, Func<TData> getCurrentData, Action<TData> setCurrentData,
            Optional<TData> defaultData, Func<TData, TData, bool> customDatasEqual = null)
        {
            this.options = options;
            this.getCurrentData = getCurrentData;
            this.setCurrentData = setCurrentData;
            this.defaultData = defaultData;
            this.customDatasEqual = customDatasEqual;
        }

        public void DisplayCurrentData()
        {
            // Selects the first option whose data equals the stored value, using the custom
            // comparer when one was given.
            dropdown.value = options.ToList().FindIndex(x => DatasEqual(x.Data, getCurrentData()));
        }

        private bool DatasEqual(TData data1, TData data2)
        {
            if (customDatasEqual == null)
                return Equals(data1, data2);
            else
                return customDatasEqual(data1, data2);
        }

        public void Apply()
        {
            setCurrentData(SelectedData);
        }

        public void Revert()
        {
            setCurrentData(initialData);
        }

        public void SaveInitialState()
        {
            initialData = getCurrentData();
        }

        public bool HasChanged()
        {
            // True when the pending selection differs from the snapshot. For example, with
            // initialData Windowed and FullScreenWindow selected, the result is true.
            return !DatasEqual(SelectedData, initialData);
        }

        public bool Back()
        {
            dropdown.Hide();
            // Returning true tells the caller that closing the list consumed the back press.
            return true;
        }

        public void NotifyClicked()
        {
            // Opening first focuses the dropdown GameObject; clicks on a list that is already open
            // are ignored.
            if (!dropdown.IsExpanded)
            {
                EventSystem.current.SetSelectedGameObject(dropdown.gameObject);
                dropdown.Show();
            }
        }

        public void ShowState(IButton.State state)
        {
            // Guards against calls that arrive before Awake has built the implementation.
            if (basicSettingImplementation == null)
                return;

            basicSettingImplementation.ShowState(state);
        }

        public void SetItemsTextColorOverride(Color? color)
        {
            // One override color is applied to both the items and the caption; null restores the
            // two colors captured separately in Awake.
            if (color != null)
                dropdown.itemText.color = dropdown.captionText.color = color.Value;
            else
            {
                dropdown.itemText.color = initialItemsColor;
                dropdown.captionText.color = initialCaptionColor;
            }
        }

        public void RestoreDefault()
        {
            if (defaultData != null)
            {
                // Closes the list, writes the default and makes it the new baseline so HasChanged
                // then reports false. It then selects the default in the list and notifies
                // listeners with the value read back through getCurrentData.
                dropdown.Hide();
                setCurrentData(defaultData.Value);
                initialData = defaultData.Value;
                DisplayCurrentData();
                NotifyChanged(getCurrentData());
            }
        }

        public void Hide()
        {
            dropdown.Hide();
        }

        /// <summary>
        /// Pairs a value with its label. Each constructor fills only one of the two label
        /// properties and leaves the other null.
        /// </summary>
        public class Option
        {
            public TData Data { get; }
            public LocalizedString LocalizedDisplayString { get; }
            public string DisplayString { get; }

            public Option(TData data, LocalizedString localizedDisplayString)
            {
                Data = data;
                LocalizedDisplayString = localizedDisplayString;
            }

            public Option(TData data, string displayString)
            {
                Data = data;
                DisplayString = displayString;
            }
        }
    }
}
