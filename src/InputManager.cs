/*
 * Singleton that owns the generated InputMaster and the InputActionsHandler and tracks which input
 * backend (plain Unity or Unity-Steam hybrid) and which gamepad family is active. Unity scheme
 * changes, significant mouse movement, keyboard presses and Steam actions all lead to
 * NotifySchemeChanged, which stores ActiveGamepad and raises OnSchemeChanged. OnAwake creates the
 * input objects and sprite resolvers, Start enables the action maps and wires events, and Update
 * watches the Steam controller count to report lost devices. The negative execution order runs its
 * callbacks ahead of scripts at the default order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InputActionsSystem;
using InputActionsSystem.UnitySteamHybrid;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;
using MibeNo.Utility;
using Utility;

[DefaultExecutionOrder(-10)]
public class InputManager : Singleton<InputManager>
{
    [SerializeField] private string defaultDesktopScheme;
    [SerializeField] private string defaultGamepadScheme;
    [SerializeField] private string alternativeGamepadScheme;
    [SerializeField] private GamepadIconsProvider gamepadIcons;
    [SerializeField] private UnityInputManager unityInputManager;
    [SerializeField] private DesktopIconsSet desktopIcons;
    [SerializeField] private GlyphGenerator glyphGenerator;

    /// <summary>
    /// Read by the gamepad-scheme callback given to unityInputManager.Init, so a change takes
    /// effect at the next scheme refresh.
    /// </summary>
    private bool useAlternativeGamepadLayout;

    private InputSystemType inputSystemMode;

    public InputMaster InputMaster { get; set; }
    public InputActionsHandler ActionsHandler { get; private set; }

    public GamepadIconsProvider GamepadIconsProvider { get => gamepadIcons; }
    public DesktopIconsSet DesktopIcons { get => desktopIcons; }
    public UnityInputManager UnityInputManager { get => unityInputManager; }
    public GamepadType ActiveGamepad { get; private set; }
    public InputSystemType ActiveMode { get => inputSystemMode; }
    public GlyphGenerator GlyphGenerator { get => glyphGenerator; }

    /// <summary>
    /// A settable delegate property rather than an event, so assigning to it replaces every
    /// existing subscriber.
    /// </summary>
    public Action<SchemeChangeData> OnSchemeChanged { get; set; }
    public event Action<InputSystemType> OnActiveModeChanged;
    public event Action OnDeviceLost;

    #region Rebind Event
    public event Action OnRebind;

    private float lastTimeGamepadActive;

    #endregion

    /// <summary>
    /// Subscribes GenerateDynamicInputActions to OnRebind so the sprite resolvers are rebuilt after
    /// each NotifyRebind, and also runs it once now for the initial bindings.
    /// </summary>
    protected override void OnAwake()
    {
        InputMaster = new InputMaster();
        ActionsHandler = new InputActionsHandler();

        OnRebind += GenerateDynamicInputActions;
        GenerateDynamicInputActions();

        gamepadIcons.Init();
        desktopIcons.Init();
    }

    /// <summary>
    /// Gives each of the three motor button actions a resolver that chooses which binding's icon to
    /// show. Bindings are reordered so non-stick paths come before leftStick or rightStick paths,
    /// and the first one in the player's current control scheme wins. If a button binding and a
    /// leftStick binding both match, the button is shown.
    /// </summary>
    private void GenerateDynamicInputActions()
    {
        List<UniversalButtonAction> buttonActions = new()
        {
            ActionsHandler.InGame_Motor_Left,
            ActionsHandler.InGame_Motor_Middle,
            ActionsHandler.InGame_Motor_Right,
        };

        foreach (UniversalButtonAction buttonAction in buttonActions)
        {
            UniversalButtonAction action = buttonAction;

            action.UnityAction.SetSpriteBindingResolver((IReadOnlyList<InputBinding> bindings) =>
            {
                // Stick-types must go last
                bindings = bindings.OrderByDescending(x => x.effectivePath.Contains("leftStick") ||
                                                           x.effectivePath.Contains("rightStick") ? 0 : 1)
                                    .ToArray();

                // FirstOrDefault gives a default InputBinding when no binding belongs to the
                // current scheme.
                InputBinding binding = bindings.FirstOrDefault(x => InputBinding.MaskByGroup(unityInputManager.PlayerInput.currentControlScheme)
                                        .Matches(x));

                return binding;

            });
        }
    }

    private void CopyBinding(InputAction sourceInputAction, InputAction targetInputAction, string targetBindingName, string[] validGroups)
    {
        while(true)
        {
            var bindings = targetInputAction.bindings;
            int index = bindings.IndexOf(x => x.name == targetBindingName);
            if (index == -1)
            {
                break;
            }
            targetInputAction.ChangeBinding(index).Erase();
        }

        foreach (InputBinding sourceBinding in sourceInputAction.bindings.Where(x => x.name == targetBindingName && validGroups.Any((group) => InputBinding.MaskByGroup(group).Matches(x))))
        {
            InputBinding newBinding = new InputBinding(sourceBinding.effectivePath, groups: sourceBinding.groups, name: sourceBinding.name);

            targetInputAction.AddBinding(newBinding);
        }
    }

    /// <summary>
    /// Enables the Debug, Menu and Player maps before unityInputManager.Init receives InputMaster,
    /// then subscribes to scheme, mouse, Steam and device-loss events and tries to start on a
    /// gamepad scheme.
    /// </summary>
    private void Start()
    {
        InputMaster.Debug.Enable();
        InputMaster.Menu.Enable();
        InputMaster.Player.Enable();

        // Scheme names are passed as callbacks so each lookup sees the current
        // useAlternativeGamepadLayout value.
        unityInputManager.Init(InputMaster, () => defaultDesktopScheme, () => useAlternativeGamepadLayout ? alternativeGamepadScheme : defaultGamepadScheme);

        unityInputManager.OnSchemeChanged += OnUnitySchemeChanged;

        unityInputManager.SignificantMouseMovement += UnityInputManager_SignificantMouseMovement;

        ActionsHandler.AnySteamActionPerformed += ActionsHandler_AnySteamActionPerformed;

        // Unity's device-lost callback is forwarded only in pure Unity mode; in hybrid mode Update
        // detects loss from the Steam controller count.
        unityInputManager.PlayerInput.onDeviceLost += (PlayerInput _) =>
        {
            if (inputSystemMode != InputSystemType.Unity) { return; }

            OnDeviceLost?.Invoke();
        };

        unityInputManager.SwitchToGamepadSchemeIfPossible();

        if (inputSystemMode == InputSystemType.Unity)
        {
            SwitchToUnityInput();
        }
    }

    /// <summary>
    /// Mouse movement while a gamepad is active switches to the desktop scheme and reports it as
    /// mouse-caused; nothing happens when no gamepad is active.
    /// </summary>
    private void UnityInputManager_SignificantMouseMovement()
    {
        if (ActiveGamepad != GamepadType.None)
        {
            unityInputManager.SwitchToDesktopScheme();
            NotifySchemeChanged(GamepadType.None, true);
        }
    }

    private void ActionsHandler_AnySteamActionPerformed()
    {
        NotifySteamInputUsed();
    }

    private void OnUnitySchemeChanged(UnityInputManager.SchemeChangeData data)
    {
        // only notify device changes when let's say unity is not using gamepad, but steam input does

        if (inputSystemMode == InputSystemType.UnitySteamHybrid && data.Gamepad != null)
        {
            // In hybrid mode Unity gamepad input is ignored and Steam reports the pad, so only
            // changes to a non-gamepad scheme (null Gamepad) get past here.
            return;
        }

        // A DualShock device maps to PlayStation, an XInput device to Xbox, any other gamepad to
        // Unknown, and no gamepad to None.
        GamepadType gamepadType;
        if (data.Gamepad == null)
        {
            gamepadType = GamepadType.None;
        }
        else if (data.Gamepad is DualShockGamepad)
        {
            gamepadType = GamepadType.PlayStation;
        }
        else if (data.Gamepad is XInputController)
        {
            gamepadType = GamepadType.Xbox;
        }
        else
        {
            gamepadType = GamepadType.Unknown;
        }

        // CausedByMouseMovement is true only when a Mouse triggered the scheme change.
        NotifySchemeChanged(gamepadType, data.SourceDevice is Mouse);
    }

    /// <summary>
    /// Any key pressed while a gamepad is active reports a switch to None. The Steam controller
    /// count is then compared with the previous frame: a change logs the devices, and a drop from
    /// non-zero to zero raises OnDeviceLost, so 1 to 0 raises it but 0 to 0 does not.
    /// </summary>
    private void Update()
    {
        if (Keyboard.current != null && ActiveGamepad != GamepadType.None)
        {
            if (Keyboard.current.anyKey.wasPressedThisFrame)
            {
                NotifySchemeChanged(GamepadType.None, false);
            }
        }

        ActionsHandler.Update();

        if (ActionsHandler.ConnectedControllers != null && ActionsHandler.ConnectedControllers.Length != steamConnectedControllersLastFrame)
        {
            PrintSteamDevices();
        }

        if (ActionsHandler.ConnectedControllers != null)
        {
            if (ActionsHandler.ConnectedControllers.Length == 0 && steamConnectedControllersLastFrame != 0)
            {
                OnDeviceLost?.Invoke();
            }
        }

        steamConnectedControllersLastFrame = ActionsHandler.ConnectedControllers.Length;
    }

    private void LateUpdate()
    {
        ActionsHandler.LateUpdate();
    }

    /// <summary>
    /// Steam controller count seen in the previous Update; starting at 0 means the first frame with
    /// controllers logs them but raises no loss.
    /// </summary>
    private int steamConnectedControllersLastFrame = 0;

    /// <summary>
    /// Logs the Steam input type of each connected controller; returns early when Steam is not
    /// initialized or no controller list exists yet.
    /// </summary>
    private void PrintSteamDevices()
    {
        if (!SteamManager.Initialized || ActionsHandler.ConnectedControllers is null)
        {
            return;
        }

        IEnumerable<Steamworks.ESteamInputType> inputTypes = ActionsHandler.ConnectedControllers.Select(x => Steamworks.SteamInput.GetInputTypeForHandle(x));
        Debug.Log($"Steam devices: {string.Join(", ", inputTypes)}");
    }

    public bool IsUsingGamepad()
    {
        return ActiveGamepad != GamepadType.None;
    }

    /// <summary>
    /// Does nothing if already in hybrid mode. Otherwise it switches the handler to hybrid, makes
    /// unityInputManager ignore gamepads, takes the gamepad type from Steam and then raises
    /// OnActiveModeChanged.
    /// </summary>
    public void SwitchToSteamHybridInput()
    {
        if (inputSystemMode == InputSystemType.UnitySteamHybrid)
        {
            return;
        }

        inputSystemMode = InputSystemType.UnitySteamHybrid;
        Debug.Log($"Use Unity-Steam hybrid input");
        PrintSteamDevices();
        ActionsHandler.SetInputSystemType(InputSystemType.UnitySteamHybrid);
        unityInputManager.SetGamepadInputIgnore(true);

        NotifySteamInputUsed();

        OnActiveModeChanged?.Invoke(inputSystemMode);
    }

    /// <summary>
    /// Runs only while no gamepad is active, and types the pad from the first connected Steam
    /// controller: PS3, PS4 or PS5 maps to PlayStation, Xbox 360 or Xbox One to Xbox, and anything
    /// else to Unknown.
    /// </summary>
    private void NotifySteamInputUsed()
    {
        if (ActiveGamepad != GamepadType.None)
        {
            return;
        }

        // GetConnectedControllers fills this 16-slot buffer and returns how many slots are used.
        Steamworks.InputHandle_t[] inputs = new Steamworks.InputHandle_t[16];
        int amountOfControllers = Steamworks.SteamInput.GetConnectedControllers(inputs);

        Steamworks.ESteamInputType firstConnectedInput = Steamworks.SteamInput.GetInputTypeForHandle(inputs.Take(amountOfControllers).ToArray()[0]);

        GamepadType gamepadType = GamepadType.Unknown;
        if (firstConnectedInput == Steamworks.ESteamInputType.k_ESteamInputType_PS5Controller
            || firstConnectedInput == Steamworks.ESteamInputType.k_ESteamInputType_PS4Controller
            || firstConnectedInput == Steamworks.ESteamInputType.k_ESteamInputType_PS3Controller)
        {
            gamepadType = GamepadType.PlayStation;
        }
        else if (firstConnectedInput == Steamworks.ESteamInputType.k_ESteamInputType_XBox360Controller
            || firstConnectedInput == Steamworks.ESteamInputType.k_ESteamInputType_XBoxOneController)
        {
            gamepadType = GamepadType.Xbox;
        }

        NotifySchemeChanged(gamepadType, false);
    }

    /// <summary>
    /// Mirrors SwitchToSteamHybridInput, restoring Unity gamepad input and taking the type from
    /// unityInputManager's active gamepad, which gives None when it is null.
    /// </summary>
    public void SwitchToUnityInput()
    {
        if (inputSystemMode == InputSystemType.Unity)
        {
            return;
        }

        inputSystemMode = InputSystemType.Unity;
        Debug.Log($"Use Unity input");
        ActionsHandler.SetInputSystemType(InputSystemType.Unity);
        unityInputManager.SetGamepadInputIgnore(false);

        GamepadType gamepadType = unityInputManager.ActiveGamepad is null ? GamepadType.None : unityInputManager.ActiveGamepad.GetGamepadType();
        NotifySchemeChanged(gamepadType, false);

        OnActiveModeChanged?.Invoke(inputSystemMode);
    }

    /// <summary>
    /// Stores the choice and asks unityInputManager to refresh, which reads the flag through the
    /// scheme callback set in Start.
    /// </summary>
    public void UseAlternativeGamepadLayout(bool useAlternativeGamepadLayout)
    {
        this.useAlternativeGamepadLayout = useAlternativeGamepadLayout;
        unityInputManager.RefreshGamepadScheme();
    }

    /// <summary>
    /// The only place ActiveGamepad is written, so IsUsingGamepad and every early-return check
    /// depend on the calls routed through here.
    /// </summary>
    private void NotifySchemeChanged(GamepadType activeGamepad, bool causedByMouseMovement)
    {
        ActiveGamepad = activeGamepad;

        OnSchemeChanged?.Invoke(new SchemeChangeData(activeGamepad, causedByMouseMovement));
    }

    /// <summary>
    /// Raising OnRebind also rebuilds the motor-action sprite resolvers through
    /// GenerateDynamicInputActions.
    /// </summary>
    public void NotifyRebind()
    {
        OnRebind?.Invoke();
    }

    /// <summary>
    /// Immutable payload for OnSchemeChanged, separate from UnityInputManager.SchemeChangeData.
    /// </summary>
    public class SchemeChangeData
    {
        public GamepadType Gamepad { get; }
        public bool CausedByMouseMovement { get; }

        public SchemeChangeData(GamepadType gamepad, bool causedByMouseMovement)
        {
            Gamepad = gamepad;
            CausedByMouseMovement = causedByMouseMovement;
        }
    }

    /// <summary>
    /// Builds, for each button action, the set of actions passed to SetActionFrameRestrictions. UI
    /// actions get every game action; game actions get every UI action plus InGame_Interact;
    /// InGame_Interact also gets every game action. Repeated keys share one HashSet, so entries
    /// merge without duplicates and each action is configured once.
    /// </summary>
    public void ConfigureInputsDispatcher(InputsDispatcher inputsDispatcher)
    {
        Dictionary<IButtonInputAction, HashSet<IButtonInputAction>> actionRestrictions = new();

        void AddRestrictions(IButtonInputAction action, IEnumerable<IButtonInputAction> restrictions)
        {
            if (!actionRestrictions.ContainsKey(action))
            {
                actionRestrictions.Add(action, new HashSet<IButtonInputAction>());
            }

            actionRestrictions[action].AddRange(restrictions);
        }

        foreach (var act in ActionsHandler.UIButtonActions)
        {
            AddRestrictions(act, ActionsHandler.GameButtonActions);
        }

        foreach (var act in ActionsHandler.GameButtonActions)
        {
            AddRestrictions(act, ActionsHandler.UIButtonActions);
        }

        foreach (var act in ActionsHandler.GameButtonActions)
        {
            AddRestrictions(act, new[] { ActionsHandler.InGame_Interact });
        }

        AddRestrictions(ActionsHandler.InGame_Interact, ActionsHandler.GameButtonActions);

        foreach (var (action, restrictions) in actionRestrictions)
        {
            inputsDispatcher.SetActionFrameRestrictions(action, restrictions);
        }
    }
}
