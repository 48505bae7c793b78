/*
 * Presents a UI Toggle as an on/off setting. BindData supplies a getter, a setter and an optional
 * default, and DisplayCurrentData copies the stored value into the toggle. Every change of the
 * toggle's value, whether from a click, NotifyClicked or DisplayCurrentData, writes the value back
 * through the setter and raises both change events. BindData must run before the toggle first
 * changes, because the listener calls setDataValue directly.
 */
using System;
using MibeNo;
using UnityEngine;
using UnityEngine.UI;

namespace SettingsScreenSystem
{
    /// <summary>
    /// Setting on/off setting based on a ui toggle element.
    /// </summary>
    public class ToggleSetting : MonoBehaviour, ISetting, IButton
    {
        [SerializeField]
        private Toggle toggle;
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private PointerEvents pointerEvents;
        [SerializeField]
        private SettingsHighlightController settingsHighlightController;

        /// <summary>
        /// Accessors for the stored value, supplied by BindData; the toggle only mirrors what they
        /// hold.
        /// </summary>
        private Func<bool> getDataValue;
        private Action<bool> setDataValue;
        /// <summary>
        /// Null means there is no default, and RestoreDefault then does nothing.
        /// </summary>
        private bool? defaultData;

        public bool On => toggle.isOn;
        public Action<bool> OnChanged { get; set; }
        private Action OnChangedNoArgs { get; set; }
        /// <summary>
        /// Routes ISetting's parameterless event into OnChangedNoArgs, so NotifyChanged reaches
        /// both ISetting subscribers and holders of the bool-based OnChanged property.
        /// </summary>
        event Action ISetting.OnChanged { // Explicit interface member
            add => OnChangedNoArgs += value;
            remove => OnChangedNoArgs -= value;
        }
        /// <summary>
        /// Requires both the canvas group flag set by SetEnabled and the object being active in the
        /// hierarchy.
        /// </summary>
        public bool Interactable => canvasGroup.interactable && gameObject.activeInHierarchy;
        public PointerEvents PointerEvents => pointerEvents;

        private BasicSettingImplementation basicSettingImplementation;

        void Awake()
        {
            // Unity's Toggle raises onValueChanged only when isOn actually changes, so assigning
            // the value it already shows neither writes nor notifies.
            toggle.onValueChanged.AddListener(newVal =>
            {
                setDataValue.Invoke(toggle.isOn);
                NotifyChanged(newVal);
            });
            RectTransform rectTransform = (RectTransform)transform;
            // The two null arguments leave those options of BasicSettingImplementation unset;
            // ShowState delegates highlight display to this instance.
            basicSettingImplementation = new BasicSettingImplementation(settingsHighlightController, rectTransform, null, null);
        }

        private void NotifyChanged(bool newValue)
        {
            OnChanged?.Invoke(newValue);
            OnChangedNoArgs?.Invoke();
        }

        /// <summary>
        /// Configures the settings button by giving it the data accessors and the default value.
        /// </summary>
        public void BindData(Func<bool> getDataValue, System.Action<bool> setDataValue, bool? defaultData)
        {
            this.getDataValue = getDataValue;
            this.setDataValue = setDataValue;
            this.defaultData = defaultData;
        }

        public void SetEnabled(bool enabled)
        {
            canvasGroup.interactable = enabled;
            // A disabled setting is shown at half opacity as well as becoming non-interactable.
            canvasGroup.alpha = enabled ? 1f : 0.5f;
        }

        public void Init(SettingsContext settingsContext)
        {
            // do nothing
        }

        public void DisplayCurrentData()
        {
            // If the stored value differs from what is shown, this assignment fires the listener,
            // which writes the same value back and raises the change events.
            toggle.isOn = getDataValue();
        }

        public void NotifyClicked()
        {
            // Only flips the toggle; storing the value and notifying are left to the
            // onValueChanged listener.
            toggle.isOn = !toggle.isOn;
        }

        public void ShowState(IButton.State state)
        {
            if (basicSettingImplementation == null) return;
            basicSettingImplementation.ShowState(state);
        }

        public void RestoreDefault()
        {
            if (defaultData != null)
            {
                // If the toggle showed a different value, DisplayCurrentData also fires the
                // listener, so change events come from that path as well as from the explicit
                // NotifyChanged below.
                setDataValue(defaultData.Value);
                DisplayCurrentData();
                NotifyChanged(getDataValue());
            }
        }
    }
}
