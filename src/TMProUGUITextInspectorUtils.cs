/*
 * Prepends the given text to the current text of an assigned TextMeshPro UGUI field.
 */
using TMPro;
using UnityEngine;

public class TMProUGUITextInspectorUtils : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI textField;

    public void Prepend(string text)
    {
        textField.text = text + textField.text;
    }
}
