/*
 * Shows its content only while a gamepad is active, checked on Start and on each scheme change.
 * onShow fires each time the content is set active, even if it was already visible.
 */
using UnityEngine;
using UnityEngine.Events;

public class GamepadUIElement : MonoBehaviour
{
    [SerializeField]
    private GameObject content;

    [SerializeField]
    private UnityEvent onShow;

    private void Start()
    {
        UpdateVisibility(Singleton<InputManager>.GetInstance().ActiveGamepad != GamepadType.None);

        var inputManager = Singleton<InputManager>.GetInstance();
        inputManager.OnSchemeChanged += OnSchemeChanged;
    }

    private void OnDestroy()
    {
        var inputManager = Singleton<InputManager>.GetInstance();
        inputManager.OnSchemeChanged -= OnSchemeChanged;
    }

    private void OnSchemeChanged(InputManager.SchemeChangeData schemeChangeData)
    {
        UpdateVisibility(schemeChangeData.Gamepad != GamepadType.None);
    }

    private void UpdateVisibility(bool gamepadActive)
    {
        // Visibility follows the gamepad flag directly; no other condition hides the content.
        var active = gamepadActive;

        content.gameObject.SetActive(active);
        if (active)
        {
            onShow?.Invoke();
        }
    }
}
