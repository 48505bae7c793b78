/*
 * Integer input field limited to a range from minValue to maxValue, with hold-to-repeat stepping
 * from the left and right UI actions while it is hovered. Typed text is filtered character by
 * character, then parsed and clamped whenever it is read. Each step writes the new value straight
 * through Apply.
 */
using System.Linq;
using InputActionsSystem;
using TMPro;
using UnityEngine;

namespace SettingsScreenSystem
{
    public class IntInputFieldSetting : InputFieldSetting<int>
    {
        private HoldToRepeatInteractionsManager holdToRepeatInteractionsManager = new();
        protected override TMP_InputField.ContentType ContentType { get; } = TMP_InputField.ContentType.IntegerNumber;

        private int minValue;
        private int maxValue;

        private IButtonInputAction DecreaseInputAction;
        private IButtonInputAction IncreaseInputAction;

        void Start()
        {
            DecreaseInputAction = Singleton<InputManager>.GetInstance().ActionsHandler.UI_Left;
            IncreaseInputAction = Singleton<InputManager>.GetInstance().ActionsHandler.UI_Right;
        }

        /// <summary>
        /// The range must be bound before Init, because ConfigureInputField sizes and filters the
        /// field from minValue and maxValue.
        /// </summary>
        public void BindData(System.Func<int> getData, System.Action<int> setData, int minValue, int maxValue,
            Optional<int> defaultData)
        {
            BindData(getData, setData, defaultData);
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        protected override void ConfigureInputField(TMP_InputField inputField)
        {
            // The limit is the length of the longer bound's text. For example, min -50 and max 100
            // both have three characters, so the limit is 3.
            inputField.characterLimit = Mathf.Max(minValue.ToString().Count(), maxValue.ToString().Count());

            inputField.onValidateInput += (text, charIndex, addedChar) =>
            {
                // Returning '\0' drops the typed character. A minus sign is kept only as the first
                // character, and only when the range allows negatives.
                if (!char.IsNumber(addedChar) && !(minValue < 0 && addedChar == '-' && charIndex == 0))
                    return '\0';

                return addedChar;
            };

            inputField.onSubmit.AddListener((text) =>
            {
                // This runs after the base submit listener has already applied the clamped value,
                // so it only rewrites the visible text. For example, empty text or "-5" with min 0
                // becomes "0".
                if (!int.TryParse(text, out int newNumber) || newNumber < minValue)
                    inputField.text = minValue.ToString();
            });

            inputField.onDeselect.AddListener((text) =>
            {
                if (!int.TryParse(text, out int newNumber) || newNumber < minValue)
                    inputField.text = minValue.ToString();
            });
        }

        protected override int GetDataFromInputField(TMP_InputField inputField)
        {
            // Text that cannot be parsed counts as minValue, and the result is then clamped, so
            // with a range of 0 to 100 the text "150" reads as 100.
            if (!int.TryParse(inputField.text, out int number))
                number = minValue;
            return Mathf.Clamp(number, minValue, maxValue);
        }

        private void SetInputFieldValue(TMP_InputField inputField, int value)
        {
            int clampedValue = Mathf.Clamp(value, minValue, maxValue);
            inputField.text = clampedValue.ToString();
        }

        protected override void OnHover()
        {
            base.OnHover();

            // Step inputs are heard only between OnHover and OnUnhover.
            DecreaseInputAction.Performed += Decrease_performed;
            IncreaseInputAction.Performed += Increase_performed;
        }

        protected override void OnUnhover()
        {
            base.OnUnhover();

            DecreaseInputAction.Performed -= Decrease_performed;
            IncreaseInputAction.Performed -= Increase_performed;
            // Stops any repeat still running from a held key.
            holdToRepeatInteractionsManager.KillAll();
        }

        private void Increase_performed(ButtonInputContext ctx)
        {
            Increase(1);

            // A press steps by 1 at once. Holding keeps stepping by 10 after holdToRepeatDelay
            // 0.5, every repeatDelay 0.1.
            holdToRepeatInteractionsManager.Create(IncreaseInputAction, () => Increase(10),
                holdToRepeatDelay: 0.5f, repeatDelay: 0.1f);
        }

        private void Decrease_performed(ButtonInputContext ctx)
        {
            Decrease(1);

            holdToRepeatInteractionsManager.Create(DecreaseInputAction, () => Decrease(10),
                holdToRepeatDelay: 0.5f, repeatDelay: 0.1f);
        }

        private void Decrease(int value)
        {
            // Reads the clamped current value, so each step starts inside the range. For example,
            // at 3 with min 0, Decrease(10) gives -7, which is clamped to 0.
            SetInputFieldValue(inputField, GetDataFromInputField(inputField) - value);

            Apply();
        }

        private void Increase(int value)
        {
            SetInputFieldValue(inputField, GetDataFromInputField(inputField) + value);

            Apply();
        }
    }
}
