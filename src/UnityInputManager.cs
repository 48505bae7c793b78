/*
 * Chooses the control scheme for the PlayerInput, switching between a gamepad scheme and a
 * keyboard-and-mouse scheme. A switch happens when an unpaired device produces meaningful input,
 * when every paired device is lost, or when one of the public methods is called. Init must run
 * before any switch, since it supplies the action collection and the two scheme-name callbacks
 * that every switch reads. Each switch updates the binding mask, records the active gamepad and
 * raises OnSchemeChanged. Gamepads can be ignored through SetGamepadInputIgnore, and significant
 * mouse movement is forwarded from the tracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Users;
using UnityEngine.Serialization;

public class UnityInputManager : Singleton<UnityInputManager> {
    [SerializeField]
    private PlayerInput playerInput;
    [SerializeField]
    private MouseMovementTracking mouseMovementTracking;
    
    private IInputActionCollection inputActions;
    
    private System.Func<string> getDesktopControlScheme;
    private System.Func<string> getGamepadControlScheme;
    public PlayerInput PlayerInput => playerInput;

    public System.Action<SchemeChangeData> OnSchemeChanged { get; set; }

    /// <summary>
    /// When set, gamepads are left out of unpaired-device detection, lost-device recovery and
    /// RefreshGamepadScheme.
    /// </summary>
    private bool ignoreGamepadInput = false;
    public event Action SignificantMouseMovement;
    
    public IReadOnlyList<InputDevice> ActiveDevices => playerInput.devices;
    
    public string ActiveScheme => playerInput.currentControlScheme;
    
    public Gamepad ActiveGamepad { get; private set; }

    private void Awake() {
        mouseMovementTracking.SignificantMouseMovement += () => SignificantMouseMovement?.Invoke();
    }

    private void Start() {
        // Scheme switching is left entirely to this class, so PlayerInput's own automatic
        // switching is forced off.
        if (!playerInput.neverAutoSwitchControlSchemes) {
            Debug.LogWarning("Disabling auto switch of control schemes");
        }
        playerInput.neverAutoSwitchControlSchemes = true;
        
        PrintDevices();
        InputSystem.onDeviceChange += InputSystem_onDeviceChange;
    }

    private void OnDestroy() {
        InputSystem.onDeviceChange -= InputSystem_onDeviceChange;
    }

    public void Init(IInputActionCollection inputActions, System.Func<string> getDesktopControlScheme, System.Func<string> getGamepadControlScheme) {
        this.inputActions = inputActions;
        this.getDesktopControlScheme = getDesktopControlScheme;
        this.getGamepadControlScheme = getGamepadControlScheme;
        
        SwitchToAdequateControlScheme(Gamepad.current);
    }
    
    private void OnEnable() {
        InputUser.onUnpairedDeviceUsed += InputUser_onUnpairedDeviceUsed;
        InputUser.onPrefilterUnpairedDeviceActivity += InputUser_onPrefilterUnpairedDeviceActivity;
        // This is a counter, so each enable adds one while unpaired-device activity should be
        // reported, and OnDisable takes it back.
        InputUser.listenForUnpairedDeviceActivity++;
        PlayerInput.onDeviceLost += PlayerInput_onDeviceLost;
    }

    private void OnDisable() {
        InputUser.onUnpairedDeviceUsed -= InputUser_onUnpairedDeviceUsed;
        InputUser.onPrefilterUnpairedDeviceActivity -= InputUser_onPrefilterUnpairedDeviceActivity;
        InputUser.listenForUnpairedDeviceActivity--;
        PlayerInput.onDeviceLost -= PlayerInput_onDeviceLost;
    }

    private void InputSystem_onDeviceChange(InputDevice arg1, InputDeviceChange arg2) {
        PrintDevices();
    }

    private void PrintDevices() {
        Debug.Log($"Unity devices: {string.Join(", ", InputSystem.devices.Select(x => x.name))}");
    }

    private bool InputUser_onPrefilterUnpairedDeviceActivity(InputDevice device, InputEventPtr arg2) {
        if (ignoreGamepadInput && device is Gamepad) {
            return false;
        }
        
        // Only devices usable with the first PlayerInput's action asset pass; returning false
        // means the event is not passed on to onUnpairedDeviceUsed.
        InputActionAsset asset = PlayerInput.all[0].actions;
        return asset != null && asset.IsUsableWithDevice(device);
    }

    private void InputUser_onUnpairedDeviceUsed(InputControl control, InputEventPtr arg2) {
        if (ignoreGamepadInput && control.device is Gamepad) {
            return;
        }
        
        // Buttons switch at once. Other controls must show real intent: mouse input needs the
        // tracker's significant movement, and axes need a magnitude of at least 0.5, so a stick
        // resting at 0.2 is ignored.
        if (control is not ButtonControl) {
            if (control.device is Mouse && !mouseMovementTracking.SignificantMovement()) {
                return;
            }

            if (control is AxisControl axisControl && axisControl.magnitude < 0.5f) {
                return;
            }
        }
        
        SwitchToAdequateControlScheme(control.device);
    }

    private void PlayerInput_onDeviceLost(PlayerInput playerInput) {
        // Acts only when every paired device is lost. It then falls back to the first keyboard,
        // mouse or allowed gamepad in the system device list.
        if (playerInput.devices.Except(playerInput.user.lostDevices).Count() == 0) {
            InputDevice[] devices = GetCorrectDevices();
            if (devices.Length > 0) {
                SwitchToAdequateControlScheme(devices.First());
            }
        }
    }

    public void SwitchToDesktopScheme() {
        // With no keyboard or mouse this passes null, which is not a Gamepad, so the desktop
        // branch still runs.
        SwitchToAdequateControlScheme(InputSystem.devices.Where(x => x is Keyboard or Mouse).FirstOrDefault());
    }

    public void RefreshGamepadScheme() {
        // Re-pairs the active gamepad when the scheme name from the gamepad callback no longer
        // matches the current scheme.
        if (ActiveGamepad == null || ignoreGamepadInput) {
            return;
        }
        string gamepadScheme = getGamepadControlScheme();
        if (playerInput.currentControlScheme != gamepadScheme) {
            SwitchToAdequateControlScheme(ActiveGamepad);
        }
    }

    public void SwitchToGamepadSchemeIfPossible() {
        // With no gamepad connected, null is passed and the desktop scheme is chosen.
        SwitchToAdequateControlScheme(InputSystem.devices.Where(x => x is Gamepad).FirstOrDefault());
    }

    private void SwitchToAdequateControlScheme(InputDevice device) {
        Gamepad gamepad = null;
        if (device is Gamepad pad) {
            gamepad = pad;

            playerInput.SwitchCurrentControlScheme(getGamepadControlScheme(), gamepad);
        } else {
            // The desktop scheme pairs every keyboard and mouse at once, while the gamepad scheme
            // pairs just the one pad.
            playerInput.SwitchCurrentControlScheme(getDesktopControlScheme(), InputSystem.devices.Where(x => x is Keyboard or Mouse).ToArray());
        }
        // Limits the actions to bindings in the current scheme's group, so bindings for the other
        // scheme stay inactive.
        inputActions.bindingMask = InputBinding.MaskByGroup(playerInput.currentControlScheme);
        ActiveGamepad = gamepad;
        OnSchemeChanged?.Invoke(new(gamepad, device));
    }
    
    public bool IsUsingGamepad() {
        // Checks the paired devices rather than ActiveGamepad.
        return playerInput.devices.Any(x => x is Gamepad);
    }

    public void SetGamepadInputIgnore(bool ignore) {
        ignoreGamepadInput = ignore;
    }
    
    private InputDevice[] GetCorrectDevices() {
        return InputSystem.devices.Where(x => x is Keyboard or Mouse || (!ignoreGamepadInput && x is Gamepad)).ToArray();
    }

    public class SchemeChangeData {
        public Gamepad Gamepad { get; }
        public InputDevice SourceDevice { get; }

        public SchemeChangeData(Gamepad gamepad, InputDevice sourceDevice) {
            this.Gamepad = gamepad;
            this.SourceDevice = sourceDevice;
        }
    }
}
