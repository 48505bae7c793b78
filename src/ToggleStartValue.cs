/*
 * Sets a UI Toggle to a chosen start value, flipping it first so the final assignment is a change
 * that fires onValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleStartValue : MonoBehaviour {
    [SerializeField]
    private bool startValue;

    private void Start() {
        Toggle toggle = GetComponent<Toggle>();
        toggle.isOn = !startValue;
        toggle.isOn = startValue;
    }
}
