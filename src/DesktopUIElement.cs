/*
 * Shows its content only while no gamepad is active, checking once on Start and again on each
 * scheme change from the input manager. onShow fires every time the content is set active, even
 * when it was already showing.
 */
using UnityEngine;
using UnityEngine.Events;

public class DesktopUIElement : MonoBehaviour
{
    [SerializeField]
    private GameObject content;

    [SerializeField]
    private UnityEvent onShow;

    private void Start()
    {
        UpdateVisibility(Singleton<InputManager>.GetInstance().ActiveGamepad == GamepadType.None);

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
        // Uses the gamepad carried by the event rather than reading the manager again.
        UpdateVisibility(schemeChangeData.Gamepad == GamepadType.None);
    }

    /// <summary>
    /// Content shows exactly when active is true.
    /// </summary>
    private void UpdateVisibility(bool active)
    {
        content.gameObject.SetActive(active);
        if (active)
        {
            onShow?.Invoke();
        }
    }
}
