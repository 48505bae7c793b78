/*
 * Renders a live, text-only input diagnostics screen for the debug UI. Start registers the
 * component with DebugUIManager and subscribes to every button press, and those presses feed a
 * short history of recent actions. While the content panel is active, Update rebuilds the whole
 * text each frame from three sections: game-wide input state and vibration intensities, Unity
 * Input System devices and scheme, and Steam Input controllers and action sets. Show and Hide only
 * toggle the panel, and that toggle is what turns the per-frame rebuild on and off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

public class InputDebug : MonoBehaviour, DebugUIManager.IScreen
{
    [SerializeField] private RectTransform content = null;
    [SerializeField] private TextMeshProUGUI text = null;

    /// <summary>
    /// The newest action is at the end, and at most InputsHistorySize entries are kept.
    /// </summary>
    private LinkedList<InputActionsSystem.IInputAction> recentInputActions = new LinkedList<InputActionsSystem.IInputAction>();
    private const int InputsHistorySize = 5;

    private void Start()
    {
        // Starts hidden, so nothing is rebuilt until the debug UI shows this screen.
        content.gameObject.SetActive(false);
        text.text = "";
        Singleton<DebugUIManager>.GetInstance().RegisterScreen(this);
        Singleton<InputManager>.GetInstance().ActionsHandler.AnyButtonPressed += ActionsHandler_AnyButtonPressed;
    }

    private void ActionsHandler_AnyButtonPressed(InputActionsSystem.IButtonInputAction action)
    {
        recentInputActions.AddLast(action);
        // When a sixth action arrives, the oldest one at the front is dropped, so the list holds
        // the last five presses in arrival order.
        if (recentInputActions.Count > InputsHistorySize)
        {
            recentInputActions.RemoveFirst();
        }
    }

    private void Update()
    {
        // activeInHierarchy is also false when a parent is disabled, so no text is built in that
        // case either.
        if (!content.gameObject.activeInHierarchy)
        {
            return;
        }

        StringBuilder sb = new StringBuilder();
        AddUniversalInfo(sb);
        AddUnityInputInfo(sb);
        AddSteamInputInfo(sb);
        text.text = sb.ToString();
    }

    private void AddUniversalInfo(StringBuilder sb)
    {
        InputManager input = Singleton<InputManager>.GetInstance();

        sb.AppendLine("UNIVERSAL:");
        sb.AppendLine($"  Active mode: {input.ActiveMode}");
        sb.AppendLine($"  Active gamepad: {input.ActiveGamepad}");
        sb.AppendLine($"  Gamepad vibrations:");
        sb.AppendLine($"    Low frequency intensity: {Singleton<GamepadVibrationsController>.GetInstance().CurrentLowFrequencyIntensity:0.000}");
        sb.AppendLine($"    High frequency intensity: {Singleton<GamepadVibrationsController>.GetInstance().CurrentHighFrequencyIntensity:0.000}");
        sb.AppendLine($"    Max low frequency intensity: {Singleton<GamepadVibrationsController>.GetInstance().MaxRegisteredLowFrequencyIntensity:0.000}");
        sb.AppendLine($"    Max high frequency intensity: {Singleton<GamepadVibrationsController>.GetInstance().MaxRegisteredHighFrequencyIntensity:0.000}");
        sb.AppendLine($"  Inputs history ({InputsHistorySize} max):");
        // Reverse lists the newest press first without changing the stored order.
        foreach (var action in recentInputActions.Reverse())
        {
            sb.AppendLine($"    {action.ActionID}");
        }
    }

    private void AddUnityInputInfo(StringBuilder sb)
    {
        UnityInputManager unityInput = Singleton<InputManager>.GetInstance().UnityInputManager;

        sb.AppendLine("UNITY:");
        // Lists every device the Input System knows, whereas the line below lists only the devices
        // that UnityInputManager reports as active.
        sb.AppendLine("  All devices: " + string.Join(", ", UnityEngine.InputSystem.InputSystem.devices.Select(x => x.name)));
        sb.AppendLine("  Active scheme: " + unityInput.ActiveScheme);
        sb.AppendLine("  Active devices: " + string.Join(", ", unityInput.ActiveDevices.Select(x => x.name)));
    }

    private void AddSteamInputInfo(StringBuilder sb)
    {
        sb.AppendLine("STEAM:");

        if (!SteamManager.Initialized)
        {
            sb.AppendLine("  Steam not initialized");
            return;
        }

        // The buffers are sized to the Steamworks maximum; each call returns how many entries it
        // filled, and Take trims the unused tail.
        Steamworks.InputHandle_t[] connectedControllers = new Steamworks.InputHandle_t[Steamworks.Constants.STEAM_INPUT_MAX_COUNT];
        int numConnectedGamepads = Steamworks.SteamInput.GetConnectedControllers(connectedControllers);
        connectedControllers = connectedControllers.Take(numConnectedGamepads).ToArray();

        Steamworks.InputActionSetHandle_t[] activeLayers = new Steamworks.InputActionSetHandle_t[Steamworks.Constants.STEAM_INPUT_MAX_COUNT];
        // Layers and the current action set are read from the first connected controller only;
        // with no controller the layer count is 0 and the action set is a default handle.
        int numActiveLayers = connectedControllers.Length > 0 ? Steamworks.SteamInput.GetActiveActionSetLayers(connectedControllers[0], activeLayers) : 0;
        activeLayers = activeLayers.Take(numActiveLayers).ToArray();

        Steamworks.InputActionSetHandle_t activeActionSet = connectedControllers.Length > 0 ? Steamworks.SteamInput.GetCurrentActionSet(connectedControllers[0]) : new Steamworks.InputActionSetHandle_t();

        sb.AppendLine($"  Connected controllers: {connectedControllers.Length}");
        sb.AppendLine($"  Active aciton set: {activeActionSet}");
        sb.AppendLine($"  Active layers: [{string.Join(", ", activeLayers)}]");

        text.text = sb.ToString();
    }

    public bool CanShow()
    {
        return true;
    }

    public void Show()
    {
        content.gameObject.SetActive(true);
    }

    public void Hide()
    {
        content.gameObject.SetActive(false);
    }
}
