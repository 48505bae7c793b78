/*
 * Shows the binding of one input action as either a gamepad icon or a desktop icon, choosing by
 * whether the input manager reports an active gamepad. The choice is made again on Start, on each
 * SetAction call and whenever the manager raises OnSchemeChanged. Listeners of OnChanged hear
 * about each redraw.
 */
using System;
using InputActionsSystem;
using UnityEngine;

public class AdaptiveInputActionIcon : MonoBehaviour
{
    [SerializeField]
    private bool showOnlyForGamepad;

    [Header("Dependencies")]
    [SerializeField]
    private GamepadBindingIcon gamepadBindingIcon;

    [SerializeField]
    private DesktopBindingIcon dekstopBindingIcon;

    private IInputAction inputAction;

    public event Action OnChanged;

    private void Start()
    {
        DisplayActionBinding();

        var inputManager = Singleton<InputManager>.GetInstance();
        inputManager.OnSchemeChanged += InputManager_OnControlsChanged;
    }

    private void OnDestroy()
    {
        var inputManager = Singleton<InputManager>.GetInstance();
        inputManager.OnSchemeChanged -= InputManager_OnControlsChanged;
    }

    private void InputManager_OnControlsChanged(InputManager.SchemeChangeData schemeChangeData)
    {
        DisplayActionBinding();
    }

    public void SetAction(IInputAction inputAction)
    {
        this.inputAction = inputAction;

        DisplayActionBinding();
    }

    private void DisplayActionBinding()
    {
        // Both icons are hidden first so that at most one stays visible. With no action assigned,
        // both stay hidden and OnChanged is not raised.
        gamepadBindingIcon.gameObject.SetActive(false);
        dekstopBindingIcon.gameObject.SetActive(false);

        if (inputAction == null)
        {
            return;
        }

        var inputManager = Singleton<InputManager>.GetInstance();
        if (inputManager.ActiveGamepad == GamepadType.None)
        {
            // With showOnlyForGamepad set and no gamepad active, nothing is shown at all.
            if (!showOnlyForGamepad)
            {
                dekstopBindingIcon.gameObject.SetActive(true);
                dekstopBindingIcon.SetBinding(inputAction);
            }
        }
        else
        {
            gamepadBindingIcon.gameObject.SetActive(true);
            gamepadBindingIcon.SetInputAction(inputAction);
        }

        OnChanged?.Invoke();
    }
}
