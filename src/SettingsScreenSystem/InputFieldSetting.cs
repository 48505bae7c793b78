/*
 * Abstract base for settings edited by typing into a TMP_InputField. Subclasses parse the text in
 * GetDataFromInputField and set up the field in ConfigureInputField, which Init runs. This class
 * wires submit so that it parses the text, writes it through the bound setter and raises
 * OnChanged, and it shows the stored value as text. Hover and unhover reach subclasses through the
 * callbacks handed to BasicSettingImplementation.
 */
using System;
using MibeNo;
using TMPro;
using UnityEngine;

namespace SettingsScreenSystem
{
    public abstract class InputFieldSetting<T> : MonoBehaviour, ISetting, IButton
    {
        [SerializeField] protected TMP_InputField inputField;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private PointerEvents pointerEvents;
        [SerializeField] private SettingsHighlightController settingsHighlightController;

        private Func<T> getData;
        private Action<T> setData;
        private Optional<T> defaultData;

        private BasicSettingImplementation basicSettingImplementation;

        public event Action OnChanged;

        protected abstract T GetDataFromInputField(TMP_InputField inputField);
        protected abstract void ConfigureInputField(TMP_InputField inputField);
        protected abstract TMP_InputField.ContentType ContentType { get; }

        public bool Interactable => canvasGroup.interactable;

        /// <summary>
        /// Must run before any method that calls getData or setData, such as DisplayCurrentData,
        /// Apply or RestoreDefault.
        /// </summary>
        protected virtual void BindData(Func<T> getData, Action<T> setData, Optional<T> defaultData)
        {
            this.getData = getData;
            this.setData = setData;
            this.defaultData = defaultData;
        }

        protected void Apply()
        {
            setData(GetDataFromInputField(inputField));
        }

        public PointerEvents PointerEvents => pointerEvents;

        private void Awake()
        {
            // This listener is registered in Awake, so it runs ahead of any submit listener that a
            // subclass adds later in ConfigureInputField.
            inputField.onSubmit.AddListener((_) =>
            {
                Apply();
                OnChanged?.Invoke();
            });

            RectTransform rectTransform = (RectTransform) transform;
            basicSettingImplementation = new BasicSettingImplementation(settingsHighlightController, rectTransform,
                OnHover, OnUnhover);
        }

        public T GetData()
        {
            return GetDataFromInputField(inputField);
        }

        public void SetEnabled(bool enabled)
        {
            canvasGroup.interactable = enabled;
            // Disabled fields are drawn at half opacity; Interactable reads the same CanvasGroup
            // flag.
            canvasGroup.alpha = enabled ? 1f : 0.5f;
        }

        public void Init(SettingsContext settingsContext)
        {
            ConfigureInputField(inputField);
        }

        public void DisplayCurrentData()
        {
            // Shows the stored value through ToString, so the text follows T's default string
            // form.
            inputField.text = getData().ToString();
        }

        public virtual void NotifyClicked()
        {
        }

        public virtual void ShowState(IButton.State state)
        {
            if (basicSettingImplementation == null)
                return;

            basicSettingImplementation.ShowState(state);
        }

        protected virtual void OnHover()
        {
        }

        protected virtual void OnUnhover()
        {
        }

        public void RestoreDefault()
        {
            // Writes the default, refreshes the text so the field matches what was stored, then
            // notifies listeners.
            if (defaultData != null)
            {
                setData(defaultData.Value);
                DisplayCurrentData();
                OnChanged?.Invoke();
            }
        }
    }
}
