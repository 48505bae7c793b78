/*
 * Keeps a text label in step with a slider's value, formatted with a configurable .NET numeric
 * format string. It updates from the slider's change event and also re-reads the value every
 * LateUpdate, so changes made without raising the event are still shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class SliderLabel : MonoBehaviour
{
    /// <summary>
    /// With "n2", 1234.5 is shown as "1,234.50" under an en-US culture; the separators follow the
    /// current culture.
    /// </summary>
    [SerializeField] private string stringFormat = "n2";
    [SerializeField] private Slider slider;
    [SerializeField] private TextMeshProUGUI text;

    private float value;


    private void Start()
    {
        slider.onValueChanged.AddListener(UpdateValue);
        UpdateValue(slider.value);
    }

    private void OnDestroy()
    {
        // Unity's overloaded null check also catches a slider that has already been destroyed
        // during scene teardown.
        if (slider != null)
            slider.onValueChanged.RemoveListener(UpdateValue);
    }

    private void LateUpdate()
    {
        // Catches changes made without raising onValueChanged, such as SetValueWithoutNotify.
        UpdateValue(slider.value);
    }

    private void UpdateValue(float value)
    {
        this.value = value;
        UpdateText();
    }

    private void UpdateText()
    {
        text.text = value.ToString(stringFormat);
    }

    public void SetStringFormat(string stringFormat)
    {
        this.stringFormat = stringFormat;
        UpdateText();
    }
}
