/*
 * Settings slider that edits a float stored elsewhere, shown on the slider scaled by
 * displayDataScale. Values reach the slider from pointer drags, from digital left and right
 * presses with hold-to-repeat, and from an analog stick polled in Update, all passing through
 * SetSliderValue. The slider's change listener then writes the data at once, or leaves it for
 * Apply when requireApply is set. Stepping inputs are live only between the hover callbacks given
 * to BasicSettingImplementation, and they go through an InputsDispatcher context so that another
 * owner can take them over.
 */
using System;
using InputActionsSystem;
using MibeNo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SettingsScreenSystem
{
    public class SliderSetting : MonoBehaviour, IButton, IAppliedSetting, ISetting
    {
        [SerializeField] private Slider slider;
        [SerializeField] private PointerEvents pointerEvents;
        [SerializeField] private SettingsHighlightController settingsHighlightController;
        [SerializeField] private bool requireApply = false;
        [SerializeField] private SliderLabel sliderLabel;
        [SerializeField] private TextMeshProUGUI minLabel;
        [SerializeField] private TextMeshProUGUI maxLabel;

        private IButtonInputAction IncreaseInputAction;
        private IButtonInputAction DecreaseInputAction;

        public event Action OnChanged;
        public event Action OnDragged;
        public event Action OnPointerDownEvent;
        public event Action OnPointerUpEvent;

        private HoldToRepeatInteractionsManager holdToRepeatInteractionsManager = new();

        private float minSliderValue;
        private float maxSliderValue;
        /// <summary>
        /// Slider units per data unit. For example, scale 100 shows a stored 0.75 as 75, and Apply
        /// divides back.
        /// </summary>
        private float displayDataScale;

        private Func<float> getDataValue;
        private Action<float> setDataValue;
        private float? defaultData;

        /// <summary>
        /// Multiplies the per-press step to give the analog speed. With the defaults, full stick
        /// tilt moves 10 × 10 = 100 slider units per second.
        /// </summary>
        public float ClickToAnalogSpeedPerSecondScale { get; set; } = 10f;
        private float sliderChangePerClick = 10f;

        private RectTransform rectTransform;

        private bool sliderInputEnabled = false;

        /// <summary>
        /// Unrounded slider position. On a whole-number slider, small analog increments build up
        /// here until they cross a rounding boundary; slider.value alone would drop them.
        /// </summary>
        private float sliderValueFloat;

        private float initialValue;

        private BasicSettingImplementation basicSettingImplementation;

        private InputsDispatcher inputsDispatcher;
        /// <summary>
        /// Context key passed to the dispatcher; Update acts only while this context is active.
        /// </summary>
        private object inputsContextOwner;

        public PointerEvents PointerEvents => pointerEvents;
        public bool Interactable => true;

        private void Awake()
        {
            // Keeps a dispatcher that SetInputsDispatcher has already supplied; otherwise the
            // slider owns a private context keyed by itself.
            if (inputsDispatcher == null)
            {
                inputsDispatcher = new();
                inputsContextOwner = this;
                inputsDispatcher.StartContext(inputsContextOwner);
            }

            rectTransform = (RectTransform)transform;

            // EnableSliderInput and DisableSliderInput fill the same callback slots that
            // InputFieldSetting fills with OnHover and OnUnhover.
            basicSettingImplementation = new BasicSettingImplementation
                (settingsHighlightController, rectTransform, EnableSliderInput, DisableSliderInput);

            if (slider is CustomSlider customSlider)
            {
                customSlider.OnDragged += () => OnDragged?.Invoke();
                customSlider.OnPointerDownEvent += () => OnPointerDownEvent?.Invoke();
                customSlider.OnPointerUpEvent += () => OnPointerUpEvent?.Invoke();
            }
        }

        private void Update()
        {
            if (sliderInputEnabled)
            {
                if (inputsDispatcher.CheckContextActive(inputsContextOwner))
                {
                    float x = Singleton<InputManager>.GetInstance().ActionsHandler.UI_Direction.Value.x;

                    float inputMagnitude = Mathf.Abs(x);

                    if (inputMagnitude > 0f)
                    {
                        float direction;

                        // Response curve: above 0.4 tilt the speed follows the cube of the tilt,
                        // and below it a small linear creep applies. For example, x = 1 gives 1, x
                        // = 0.5 gives 0.125 and x = 0.3 gives 0.006.
                        if (inputMagnitude > 0.4)
                        {
                            direction = Mathf.Abs(Mathf.Pow(x, 3));
                        }
                        else
                        {
                            direction = inputMagnitude / 50f;
                        }

                        float signedMagnitude = Mathf.Sign(x) * Mathf.Abs(direction);

                        // Unscaled delta time keeps the rate per real second, independent of
                        // Time.timeScale.
                        SetSliderValue(sliderValueFloat + signedMagnitude * sliderChangePerClick * ClickToAnalogSpeedPerSecondScale * Time.unscaledDeltaTime);
                    }
                }
            }
        }

        public void Initialize(float minSliderValue, float maxSliderValue, float displayDataScale,
            string nValueFormat, string nValueScaledFormat, float sliderChangePerClick, Func<float> getDataValue, Action<float> setDataValue, float? defaultData = null)
        {
            this.minSliderValue = minSliderValue;
            this.maxSliderValue = maxSliderValue;
            this.displayDataScale = displayDataScale;
            this.sliderChangePerClick = sliderChangePerClick;

            this.getDataValue = getDataValue;
            this.setDataValue = setDataValue;
            this.defaultData = defaultData;

            IncreaseInputAction = Singleton<InputManager>.GetInstance().ActionsHandler.UI_Right;
            DecreaseInputAction = Singleton<InputManager>.GetInstance().ActionsHandler.UI_Left;

            slider.minValue = minSliderValue;
            slider.maxValue = maxSliderValue;

            if (sliderLabel != null)
                sliderLabel.SetStringFormat(nValueScaledFormat);

            if (minLabel != null)
                minLabel.text = minSliderValue.ToString(nValueFormat);

            if (maxLabel != null)
                maxLabel.text = maxSliderValue.ToString(nValueFormat);

            // The listener is added here, so values set before this point raise nothing.
            slider.onValueChanged.AddListener((newValue) =>
            {
                // Brings the float back in line with the slider, which may have rounded it.
                sliderValueFloat = newValue;

                if (!requireApply)
                    Apply();

                OnChanged?.Invoke();
            });

            // The initial position is set silently, so setup neither applies nor notifies.
            float clampedValue = Mathf.Clamp(getDataValue() * displayDataScale, minSliderValue, maxSliderValue);
            SetSliderValue(clampedValue, false);
        }

        /// <summary>
        /// Sets custom dispatcher and owner for the slider (instead of the default ones: the current setting item object).
        /// </summary>
        public void SetInputsDispatcher(InputsDispatcher inputsDispatcher, object inputsContextOwner)
        {
            // Detaches from the old dispatcher before switching, so no handler stays registered on
            // both.
            this.inputsDispatcher?.UnsubscribeFromInputPerformed(this.inputsContextOwner, IncreaseInputAction, Increase_performed);
            this.inputsDispatcher?.UnsubscribeFromInputPerformed(this.inputsContextOwner, DecreaseInputAction, Decrease_performed);

            this.inputsDispatcher = inputsDispatcher;
            this.inputsContextOwner = inputsContextOwner;

            // Subscribes again only if the slider is currently hovered, matching what
            // EnableSliderInput would have done.
            if (sliderInputEnabled)
            {
                inputsDispatcher.SubscribeToInputPerformed(inputsContextOwner, IncreaseInputAction, Increase_performed);
                inputsDispatcher.SubscribeToInputPerformed(inputsContextOwner, DecreaseInputAction, Decrease_performed);
            }
        }

        public void Init(SettingsContext settingsContext)
        {
            if (requireApply)
                settingsContext.RegisterAppliedSetting(this);
        }

        public void Apply()
        {
            // Converts back to data units. For example, slider 75 with scale 100 stores 0.75.
            setDataValue(slider.value / displayDataScale);
        }

        public void DisplayCurrentData()
        {
            SetSliderValue(getDataValue() * displayDataScale, false);
            OnChanged?.Invoke();
        }

        public bool HasChanged()
        {
            // Compares the slider against the data stored now, not against the saved initial
            // value, so the result shows a change that has not yet been applied.
            return !Mathf.Approximately(slider.value / displayDataScale, getDataValue());
        }

        public void Revert()
        {
            // Moves both the slider and the stored data back to the value captured by
            // SaveInitialState.
            SetAndApply(initialValue);
        }

        public void SaveInitialState()
        {
            initialValue = getDataValue();
        }

        public void SetAndApply(float value, bool notify = true)
        {
            // Clamping happens in slider units before converting back. For example, with scale
            // 100, a range of 0 to 100 and value 1.2, the value becomes 120, clamps to 100, and
            // 1.0 is stored.
            value = Mathf.Clamp(value * displayDataScale, minSliderValue, maxSliderValue) / displayDataScale;
            // A silent set keeps the change listener from applying a second time; OnChanged is
            // raised below instead.
            SetSliderValue(value * displayDataScale, false);
            setDataValue(value);

            if (notify)
                OnChanged?.Invoke();
        }

        public void NotifyClicked()
        {
        }

        public void ShowState(IButton.State state)
        {
            if (basicSettingImplementation == null)
                return;

            basicSettingImplementation.ShowState(state);
        }

        private void EnableSliderInput()
        {
            sliderInputEnabled = true;

            inputsDispatcher.SubscribeToInputPerformed(inputsContextOwner, IncreaseInputAction, Increase_performed);
            inputsDispatcher.SubscribeToInputPerformed(inputsContextOwner, DecreaseInputAction, Decrease_performed);
        }

        private void DisableSliderInput()
        {
            sliderInputEnabled = false;

            inputsDispatcher.UnsubscribeFromInputPerformed(inputsContextOwner, IncreaseInputAction, Increase_performed);
            inputsDispatcher.UnsubscribeFromInputPerformed(inputsContextOwner, DecreaseInputAction, Decrease_performed);

            // Stops any repeat still running from a held key.
            holdToRepeatInteractionsManager.KillAll();
        }

        private void Increase_performed(ButtonInputContext ctx)
        {
            // Analog sources are skipped here because Update already moves the slider from the
            // stick.
            if (!ctx.AnalogSource)
            {
                // Steps by sliderChangePerClick per press. While the key is held, the step repeats
                // after holdToRepeatDelay 0.5, every repeatDelay 0.1.
                SetSliderValue(sliderValueFloat + sliderChangePerClick);

                holdToRepeatInteractionsManager.Create(IncreaseInputAction, () =>
                    SetSliderValue(sliderValueFloat + sliderChangePerClick), holdToRepeatDelay: 0.5f, repeatDelay: 0.1f);
            }
        }

        private void Decrease_performed(ButtonInputContext ctx)
        {
            if (!ctx.AnalogSource)
            {
                SetSliderValue(sliderValueFloat - sliderChangePerClick);

                holdToRepeatInteractionsManager.Create(DecreaseInputAction, () =>
                    SetSliderValue(sliderValueFloat - sliderChangePerClick), holdToRepeatDelay: 0.5f, repeatDelay: 0.1f);
            }
        }

        private void SetSliderValue(float sliderValue, bool notify = true)
        {
            sliderValue = Mathf.Clamp(sliderValue, minSliderValue, maxSliderValue);
            sliderValueFloat = sliderValue;

            // Whole-number sliders receive the rounded value, but sliderValueFloat keeps the
            // fraction. For example, steps of 0.3 from 10 give 10.3 while the slider stays at 10;
            // then 10.6 rounds to 11, fires the listener and resets the float to 11.
            float value = slider.wholeNumbers ? Mathf.RoundToInt(sliderValueFloat) : sliderValueFloat;

            if (notify)
            {
                // A notified set goes through the change listener, which applies the value when
                // requireApply is off and raises OnChanged. Unity's Slider skips the event when
                // the new value equals the current one.
                slider.value = value;
            }
            else
            {
                slider.SetValueWithoutNotify(value);
            }
        }

        public float GetUnscaledSliderValue()
        {
            return slider.value / displayDataScale;
        }

        public void RestoreDefault()
        {
            if (defaultData != null)
            {
                SetAndApply(defaultData.Value);
                // The default becomes the new baseline, so a later Revert returns to it.
                initialValue = defaultData.Value;
                OnChanged?.Invoke();
            }
        }
    }
}
