using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// One rebindable action in the controls settings. Clicking the row waits for the next control
/// pressed and puts it on the action's binding for the current control scheme as a binding
/// override, which the game then saves with the other binding overrides; the row shows the
/// binding in use.
/// </summary>
public class RebindActionUI : MonoBehaviour
{
    [SerializeField] private string actionName;
    [SerializeField] private FloatingButton button;
    [SerializeField] private TextMeshProUGUI bindingText;
    [SerializeField] private GameObject waitingForInputOverlay;

    private InputActionRebindingExtensions.RebindingOperation rebindOperation;

    private InputMaster InputMaster => Singleton<InputManager>.GetInstance().InputMaster;

    private void Start()
    {
        waitingForInputOverlay.SetActive(false);
        button.OnClicked += StartRebind;
        Singleton<InputManager>.GetInstance().OnRebind += UpdateBindingDisplay;
        Singleton<InputManager>.GetInstance().OnSchemeChanged += OnSchemeChanged;
        UpdateBindingDisplay();
    }

    private void OnDestroy()
    {
        Singleton<InputManager>.GetInstance().OnRebind -= UpdateBindingDisplay;
        Singleton<InputManager>.GetInstance().OnSchemeChanged -= OnSchemeChanged;
        rebindOperation?.Dispose();
    }

    private void OnSchemeChanged(InputManager.SchemeChangeData data)
    {
        UpdateBindingDisplay();
    }

    /// <summary>
    /// The action's binding in the current control scheme; -1 when it has none.
    /// </summary>
    private int GetBindingIndex(InputAction action)
    {
        return action.GetBindingIndex(InputMaster.bindingMask ?? default);
    }

    private void StartRebind()
    {
        if (rebindOperation != null)
        {
            return;
        }

        InputAction action = InputMaster.FindAction(actionName);
        int bindingIndex = GetBindingIndex(action);
        if (bindingIndex < 0)
        {
            return;
        }

        // The action can't be rebound while enabled; it is enabled again once the wait is over.
        bool wasEnabled = action.enabled;
        action.Disable();
        waitingForInputOverlay.SetActive(true);

        rebindOperation = action.PerformInteractiveRebinding(bindingIndex)
            .OnCancel(operation => EndRebind(action, wasEnabled))
            .OnComplete(operation =>
            {
                EndRebind(action, wasEnabled);
                Singleton<InputManager>.GetInstance().NotifyRebind();
                GameManager.Instance.SaveGameData();
            })
            .Start();
    }

    private void EndRebind(InputAction action, bool enable)
    {
        rebindOperation.Dispose();
        rebindOperation = null;
        waitingForInputOverlay.SetActive(false);
        if (enable)
        {
            action.Enable();
        }
        UpdateBindingDisplay();
    }

    private void UpdateBindingDisplay()
    {
        InputAction action = InputMaster.FindAction(actionName);
        int bindingIndex = GetBindingIndex(action);
        bindingText.text = bindingIndex >= 0 ? action.bindings[bindingIndex].ToDisplayString() : string.Empty;
    }

    /// <summary>
    /// Stops waiting for a control; the binding stays as it was.
    /// </summary>
    public void CancelRebindOperation()
    {
        rebindOperation?.Cancel();
    }
}
