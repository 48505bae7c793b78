/*
 * Gives the game one set of named input actions, each of which reads from Unity's input system or
 * Steam Input or both. The constructor builds every action, then groups them by reflection and by
 * ActionID prefix into UI, in-game, button and analog lists. SetInputSystemType must run before
 * Steam input works: it looks up the Steam action-set handles, starts the shared Steam inputs,
 * passes the mode to every action, and caches the flat Steam lists. After that, Update and
 * LateUpdate run each frame. The Activate/Deactivate methods switch the action set and layers on
 * the first connected controller.
 */
using InputActionsSystem.Steam;
using InputActionsSystem.Unity;
using InputActionsSystem.UnitySteamHybrid;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;
using Utility;

namespace InputActionsSystem
{


    /// <summary>
    /// Owns every action object; the public lists and events here are how other code sees presses
    /// and input mode.
    /// </summary>
    public class InputActionsHandler
    {
        public UniversalAnalogAction InGame_Move { get; private set; }
        public UniversalButtonAction InGame_Dash { get; private set; }
        public UniversalButtonAction InGame_Block { get; private set; }
        public UniversalButtonAction InGame_Attack { get; private set; }
        public UniversalButtonAction InGame_ChargedAttack { get; private set; }
        public UniversalButtonAction InGame_Kick { get; private set; }
        public UniversalButtonAction InGame_Shoot { get; private set; }
        public UniversalButtonAction InGame_Throw { get; private set; }
        public UniversalButtonAction InGame_Interact { get; private set; }
        public UniversalButtonAction InGame_RetryChallenge { get; private set; }

        public UniversalButtonAction InGame_Motor_Left { get; private set; }
        public UniversalButtonAction InGame_Motor_Middle { get; private set; }
        public UniversalButtonAction InGame_Motor_Right { get; private set; }

        public UniversalButtonAction InGame_Motor_Jump { get; private set; }
        public UniversalButtonAction InGame_Motor_ShootLeft { get; private set; }
        public UniversalButtonAction InGame_Motor_ShootRight { get; private set; }

        public UniversalAnalogAction UI_Direction { get; private set; }
        public UniversalAnalogAction UI_SecondaryDirection { get; private set; }
        public UniversalButtonAction UI_Up { get; private set; }
        public UniversalButtonAction UI_Down { get; private set; }
        public UniversalButtonAction UI_Left { get; private set; }
        public UniversalButtonAction UI_Right { get; private set; }
        public UniversalButtonAction UI_PreviousTab { get; private set; }
        public UniversalButtonAction UI_NextTab { get; private set; }
        public UniversalButtonAction UI_Select { get; private set; }
        public UniversalButtonAction UI_Back { get; private set; }
        public UniversalButtonAction UI_Action1 { get; private set; }
        public UniversalButtonAction UI_Action2 { get; private set; }
        public UniversalButtonAction UI_CalibrationInput { get; private set; }
        public UniversalButtonAction UI_NextDialogueLine { get; private set; }
        public UniversalButtonAction Pause { get; private set; }
        public UniversalButtonAction UI_StartGame { get; private set; }
        public UniversalButtonAction UI_Help { get; private set; }

        /// <summary>
        /// Built by reflection over this instance's properties, so a new action property is picked
        /// up only if its type implements IInputAction.
        /// </summary>
        public IEnumerable<IInputAction> AllActions => universalActions;
        /// <summary>
        /// Stays null until SetInputSystemType has run once with UnitySteamHybrid.
        /// </summary>
        public IReadOnlyList<ISteamInputAction> SteamActions => steamInputActions;

        public IReadOnlyList<IButtonInputAction> UIButtonActions => uiButtonActions;
        public IReadOnlyList<IButtonInputAction> GameButtonActions => gameButtonActions;

        /// <summary>
        /// Shared by UI_Direction and the D-pad emulation inside the four UI navigate buttons, so
        /// one Steam stick reading drives both.
        /// </summary>
        private readonly SteamAnalogInputAction steamDirectionInput;
        private readonly SteamAnalogInputAction steamSecondaryDirectionInput;
        /// <summary>
        /// Not readonly because it stays null until SetInputSystemType creates it in hybrid mode;
        /// the navigate factories read it only when they are invoked.
        /// </summary>
        private SteamButtonInputAction steamNavigateDirectionInput;

        IReadOnlyList<IInputAction> universalActions;
        IReadOnlyList<UniversalButtonAction> buttonActions;
        IReadOnlyList<UniversalAnalogAction> analogActions;
        IReadOnlyList<UniversalAnalogAction> inGameAnalogActions;
        IReadOnlyList<UniversalAnalogAction> uiAnalogActions;
        IReadOnlyList<UniversalButtonAction> uiButtonActions;
        IReadOnlyList<UniversalButtonAction> gameButtonActions;


        IReadOnlyList<ISteamInputAction> steamInputActions;
        IReadOnlyList<ISteamInputButtonAction> steamButtonInputActions;

        /// <summary>
        /// Starts at the enum's default value, so calling SetInputSystemType with that same value
        /// returns early and sets nothing up.
        /// </summary>
        InputSystemType inputSystemType;

        /// <summary>
        /// Starts empty rather than null so the Length checks and Update loops work before Steam
        /// has reported any controller.
        /// </summary>
        public Steamworks.InputHandle_t[] ConnectedControllers { get; private set; } = new Steamworks.InputHandle_t[0];

        public event Action AnySteamActionPerformed;
        public event Action<IButtonInputAction> AnyButtonPressed;

        /// <summary>
        /// All of these stay at their default value until SetInputSystemType looks them up by name
        /// in hybrid mode.
        /// </summary>
        Steamworks.InputActionSetHandle_t menuActionSetHandle;
        Steamworks.InputActionSetHandle_t menuCalibrationLayerHandle;
        Steamworks.InputActionSetHandle_t gameActionSetHandle;
        Steamworks.InputActionSetHandle_t gameRaceActionLayerHandle;
        /// <summary>
        /// The action set last asked for by ActivateSteamMenuActions or ActivateGameActions, used
        /// to tell whether the set is changing.
        /// </summary>
        Steamworks.InputActionSetHandle_t currentSet;

        public InputActionsHandler()
        {
            steamDirectionInput = new SteamAnalogInputAction("Menu_Direction");
            steamSecondaryDirectionInput = new SteamAnalogInputAction("Menu_SecondaryDirection");

            var playerActions = Singleton<InputManager>.GetInstance().InputMaster.Player;
            var menuActions = Singleton<InputManager>.GetInstance().InputMaster.Menu;

            InGame_Move = new UniversalAnalogAction("InGame_Move", new UnityAnalogInputAction(playerActions.Move), new SteamAnalogInputAction("InGame_Move"));
            // The handle is passed as a lambda that reads the field when it is called, because
            // gameActionSetHandle is still the default value during construction.
            InGame_Dash = new UniversalButtonAction("InGame_Dash", playerActions.Dash, "InGame_Dash", () => gameActionSetHandle);
            InGame_Block = new UniversalButtonAction("InGame_Block", playerActions.Block, "InGame_Block", () => gameActionSetHandle);
            InGame_Attack = new UniversalButtonAction("InGame_Attack", playerActions.Attack, "InGame_Attack", () => gameActionSetHandle);
            InGame_ChargedAttack = new UniversalButtonAction("InGame_ChargedAttack", playerActions.ChannelAttack, "InGame_ChargedAttack", () => gameActionSetHandle);
            InGame_Kick = new UniversalButtonAction("InGame_Kick", playerActions.Kick, "InGame_Kick", () => gameActionSetHandle);
            InGame_Shoot = new UniversalButtonAction("InGame_Shoot", playerActions.ShootAttack, "InGame_Shoot", () => gameActionSetHandle);
            InGame_Throw = new UniversalButtonAction("InGame_Throw", playerActions.Throw, "InGame_Throw", () => gameActionSetHandle);
            InGame_Interact = new UniversalButtonAction("InGame_Interact", playerActions.Interact, "InGame_Interact", () => gameActionSetHandle);
            InGame_RetryChallenge = new UniversalButtonAction("InGame_RetryChallenge", playerActions.RetryChallenge, "InGame_RetryChallenge", () => gameActionSetHandle);
            // The motor actions are bound to the race layer handle, not the base game set, so
            // their Steam bindings belong to that layer.
            InGame_Motor_Left = new UniversalButtonAction("InGame_Motor_Left", playerActions.Motor_Left, "InGame_Motor_Left", () => gameRaceActionLayerHandle);
            InGame_Motor_Middle = new UniversalButtonAction("InGame_Motor_Middle", playerActions.Motor_Middle, "InGame_Motor_Middle", () => gameRaceActionLayerHandle);
            InGame_Motor_Right = new UniversalButtonAction("InGame_Motor_Right", playerActions.Motor_Right, "InGame_Motor_Right", () => gameRaceActionLayerHandle);
            InGame_Motor_Jump = new UniversalButtonAction("InGame_Motor_Jump", playerActions.Motor_Jump, "InGame_Motor_Jump", () => gameRaceActionLayerHandle);
            InGame_Motor_ShootLeft = new UniversalButtonAction("InGame_Motor_ShootLeft", playerActions.Motor_ShootLeft, "InGame_Motor_ShootLeft", () => gameRaceActionLayerHandle);
            InGame_Motor_ShootRight = new UniversalButtonAction("InGame_Motor_ShootRight", playerActions.Motor_ShootRight, "InGame_Motor_ShootRight", () => gameRaceActionLayerHandle);

            UI_Direction = new UniversalAnalogAction("UI_Direction", new UnityAnalogInputAction(menuActions.Direction), steamDirectionInput);
            UI_SecondaryDirection = new UniversalAnalogAction("UI_SecondaryDirection", new UnityAnalogInputAction(menuActions.SecondaryDirection), steamSecondaryDirectionInput);

            // Each navigate button merges a Unity action, a Steam button and an emulated D-pad
            // direction taken from the shared Steam stick.
            UI_Up = CreateNavigateInputAction("UI_Up", menuActions.Up, "Menu_Up", DPadDirection.Up);
            UI_Down = CreateNavigateInputAction("UI_Down", menuActions.Down, "Menu_Down", DPadDirection.Down);
            UI_Left = CreateNavigateInputAction("UI_Left", menuActions.Left, "Menu_Left", DPadDirection.Left);
            UI_Right = CreateNavigateInputAction("UI_Right", menuActions.Right, "Menu_Right", DPadDirection.Right);

            UI_PreviousTab = new UniversalButtonAction("UI_PreviousTab", menuActions.PreviousTab, "Menu_PreviousTab", () => menuActionSetHandle);
            UI_NextTab = new UniversalButtonAction("UI_NextTab", menuActions.NextTab, "Menu_NextTab", () => menuActionSetHandle);
            UI_Select = new UniversalButtonAction("UI_Select", menuActions.Select, "Menu_Select", () => menuActionSetHandle);
            UI_Back = new UniversalButtonAction("UI_Back", menuActions.Back, "Menu_Back", () => menuActionSetHandle);
            UI_Action1 = new UniversalButtonAction("UI_Action1", menuActions.Action1, "Menu_Action1", () => menuActionSetHandle);
            UI_Action2 = new UniversalButtonAction("UI_Action2", menuActions.Action2, "Menu_Action2", () => menuActionSetHandle);

            // The Unity side reuses the player's Attack action, while the Steam side is built by a
            // factory bound to the calibration layer.
            UI_CalibrationInput = new UniversalButtonAction("UI_CalibrationInput", new UnityButtonInputAction(playerActions.Attack), () => new SteamButtonInputAction("Menu_Calibration_Input", menuCalibrationLayerHandle));
            // Shares the Steam "Menu_Select" action with UI_Select, so one Steam press counts as
            // both.
            UI_NextDialogueLine = new UniversalButtonAction("UI_NextDialogueLine", menuActions.NextDialogueLine, "Menu_Select", () => menuActionSetHandle);
            // Its ActionID "TogglePause" has neither prefix used below, so Pause reaches the UI
            // and game lists only through the explicit Append calls.
            Pause = new UniversalButtonAction("TogglePause", menuActions.Pause, "Pause", () => menuActionSetHandle);
            // Shares the Steam "Pause" action with Pause.
            UI_StartGame = new UniversalButtonAction("UI_StartGame", menuActions.StartGame, "Pause", () => menuActionSetHandle);
            UI_Help = new UniversalButtonAction("UI_Help", menuActions.Help, "Menu_Help", () => menuActionSetHandle);

            // Runs after every property above has been assigned, so the reflected lists hold the
            // constructed objects and no nulls.
            universalActions = ReflectionUtility.GetPropertiesImplementingInterface<IInputAction>(this);
            buttonActions = ReflectionUtility.GetPropertiesOfType<UniversalButtonAction>(this);
            analogActions = ReflectionUtility.GetPropertiesOfType<UniversalAnalogAction>(this);

            // Grouped by substring, not by property: for example "InGame_Move" goes to
            // inGameAnalogActions and "UI_Direction" to uiAnalogActions. An ID with neither part
            // lands in neither list and gets no Steam initialization in SetInputSystemType.
            inGameAnalogActions = analogActions.Where(x => x.ActionID.Contains("InGame_")).ToArray();
            uiAnalogActions = analogActions.Where(x => x.ActionID.Contains("UI_")).ToArray();

            // Pause is appended to both lists so it is reachable from the menu and from gameplay.
            uiButtonActions = buttonActions.Where(x => x.ActionID.Contains("UI_")).Append(Pause).ToArray();
            gameButtonActions = buttonActions.Where(x => x.ActionID.Contains("InGame_")).Append(Pause).ToArray();

            // A local function called above its declaration, which C# allows. Its Steam array is
            // built lazily, so menuActionSetHandle and steamNavigateDirectionInput are read at
            // call time, not during construction.
            UniversalButtonAction CreateNavigateInputAction(string actionID, UnityEngine.InputSystem.InputAction unityInputAction, string steamActionId, DPadDirection dPadDirection)
            {
                return new UniversalButtonAction(actionID,
                      new UnityButtonInputAction(unityInputAction),
                      () => new ISteamInputButtonAction[] { 
                          new SteamButtonInputAction(steamActionId, menuActionSetHandle),
                          new SteamAnalogAsDPadButtonInputAction(steamDirectionInput,steamNavigateDirectionInput, dPadDirection)
                      });

            }

            // Forwards each button's events to the handler's own events. AnyButtonPressed passes
            // the button that fired, so listeners need not subscribe to every action.
            foreach (var buttonAction in buttonActions)
            {
                buttonAction.SteamPerformed += () => { AnySteamActionPerformed?.Invoke(); };
                buttonAction.Performed += _ => { AnyButtonPressed?.Invoke(buttonAction); };
            }
        }

        /// <summary>
        /// Switching the mode does most of the Steam setup, so Steam bindings give nothing until
        /// this has been called with UnitySteamHybrid.
        /// </summary>
        public void SetInputSystemType(InputSystemType inputSystemType)
        {
            // Calling again with the same mode is a no-op, so handles and the Steam input objects
            // are set up once per switch into hybrid mode.
            if (inputSystemType == this.inputSystemType)
                return;

            this.inputSystemType = inputSystemType;



            if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                // Handles are looked up by action-set and layer names, which must match the names
                // in the Steam Input configuration.
                menuActionSetHandle = Steamworks.SteamInput.GetActionSetHandle("MenuControls");
                menuCalibrationLayerHandle = Steamworks.SteamInput.GetActionSetHandle("MenuCalibrationLayer");
                gameActionSetHandle = Steamworks.SteamInput.GetActionSetHandle("InGameControls");
                gameRaceActionLayerHandle = Steamworks.SteamInput.GetActionSetHandle("InGameRaceLayer");

                steamDirectionInput.InitializeSteamInput(menuActionSetHandle);
                steamSecondaryDirectionInput.InitializeSteamInput(menuActionSetHandle);

                // Created before the per-action SetInputSystemType loop below, so the navigate
                // factories that capture it see this instance if they are invoked there.
                steamNavigateDirectionInput = new SteamButtonInputAction("Menu_NavigateDirection", menuActionSetHandle);
                // In-game analog actions go to the game set and UI ones to the menu set, which
                // relies on the prefix grouping from the constructor.
                foreach (var action in inGameAnalogActions)
                {
                    action.InitializeSteam(gameActionSetHandle);
                }
              
                foreach (var action in uiAnalogActions)
                {
                    action.InitializeSteam(menuActionSetHandle);
                }

                
               

                // Every button action contains its steam inout action already so not nescesary to iterate over it too


                Steamworks.InputHandle_t[] connectedControllers = new Steamworks.InputHandle_t[Steamworks.Constants.STEAM_INPUT_MAX_COUNT];
                // GetConnectedControllers fills the fixed-size buffer and returns how many entries
                // are valid. Take trims the rest, so for example 1 connected controller gives a
                // one-element array.
                int numConnectedControllers = Steamworks.SteamInput.GetConnectedControllers(connectedControllers);
                ConnectedControllers = connectedControllers.Take(numConnectedControllers).ToArray();

                // The shared Steam inputs are enabled here, not in each action, because several
                // actions wrap the same objects.
                steamDirectionInput.Enable();
                steamSecondaryDirectionInput.Enable();
                steamNavigateDirectionInput.Enable();
            }

            // Every action gets the new mode, including in non-Steam modes, so each can choose its
            // own source.
            foreach (var action in buttonActions)
            {
                action.SetInputSystemType(inputSystemType);
            }
            foreach (var action in analogActions)
            {
                action.SetInputSystemType(inputSystemType);
            }



            if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                // Built only once, after the actions have their Steam inputs, and kept for later
                // switches. Distinct drops repeats that arise where actions share Steam inputs.
                if (steamInputActions == null)
                {
                    steamInputActions = buttonActions.SelectMany(x => x.SteamInputActions)
                        .Select(x => (ISteamInputAction)x)
                        .Concat(analogActions.Select(x => x.SteamInputAction))
                        .Distinct()
                        .ToArray();

                    // Kept apart from steamInputActions because only button inputs get the
                    // LateUpdate call.
                    steamButtonInputActions = buttonActions.SelectMany(x => x.SteamInputActions)
                        .Distinct()
                        .ToArray();
                }
            }
        }

        /// <summary>
        /// Call once per frame. Steam state is pumped before the actions read it, so each action
        /// sees this frame's values and controller list.
        /// </summary>
        public void Update()
        {
            // Without Steam the controller list stays as it was, often empty, and the actions
            // still update their Unity side.
            if (SteamManager.Initialized)
            {
                Steamworks.SteamInput.RunFrame(true);
                Steamworks.InputHandle_t[] connectedControllers = new Steamworks.InputHandle_t[Steamworks.Constants.STEAM_INPUT_MAX_COUNT];
                int numConnectedControllers = Steamworks.SteamInput.GetConnectedControllers(connectedControllers);
                ConnectedControllers = connectedControllers.Take(numConnectedControllers).ToArray();
            }
            foreach (var action in buttonActions)
            {
                action.Update(ConnectedControllers);
            }
            foreach (var action in analogActions)
            {
                action.Update(ConnectedControllers);
            }

            // Any Steam stick past 0.25 magnitude counts as Steam activity, for example (0.2, 0.2)
            // has magnitude about 0.283 and fires. The event fires on every frame the stick is
            // held past the threshold, not once.
            if (analogActions.Any(y => y.SteamValue.magnitude > 0.25f))
            {
                AnySteamActionPerformed?.Invoke();
            }
        }

        /// <summary>
        /// Does nothing until SetInputSystemType has built the Steam button list in hybrid mode.
        /// </summary>
        public void LateUpdate()
        {
            if (steamButtonInputActions != null)
            {
                foreach (var action in steamButtonInputActions)
                {
                    action.LateUpdate();
                }
            }
        }

        /// <summary>
        /// Sets the flag on every button and analog action, leaving Unity input as it was;
        /// UnpauseSteam clears it on the same actions.
        /// </summary>
        public void PauseSteam()
        {
            foreach (var action in buttonActions)
            {
                action.PauseSteam = true;
            }
            foreach (var action in analogActions)
            {
                action.PauseSteam = true;
            }
        }
        public void UnpauseSteam()
        {
            foreach (var action in buttonActions)
            {
                action.PauseSteam = false;
            }
            foreach (var action in analogActions)
            {
                action.PauseSteam = false;
            }
        }

        /// <summary>
        /// Switches the first connected controller to the menu set. Other controllers are not
        /// changed.
        /// </summary>
        public void ActivateSteamMenuActions()
        {
            if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                // currentSet is recorded before the controller check, so a switch made with no
                // controller is not treated as a change on a later call.
                bool changingLayer = currentSet != menuActionSetHandle;
                currentSet = menuActionSetHandle;
                if (ConnectedControllers.Length == 0)
                    return;

                Steamworks.SteamInput.ActivateActionSet(ConnectedControllers[0], menuActionSetHandle);

                // Layers are cleared only when the base set really changes, so calling this again
                // while already in menus leaves active layers, such as calibration, in place.
                if (changingLayer)
                    Steamworks.SteamInput.DeactivateAllActionSetLayers(ConnectedControllers[0]);
            }

        }
        /// <summary>
        /// Same as ActivateSteamMenuActions but for the in-game set; changing from menus clears
        /// layers, so the race layer must be activated again after this.
        /// </summary>
        public void ActivateGameActions()
        {
            if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                bool changingLayer = currentSet != gameActionSetHandle;
                currentSet = gameActionSetHandle;
                if (ConnectedControllers.Length == 0)
                    return;

                Steamworks.SteamInput.ActivateActionSet(ConnectedControllers[0], gameActionSetHandle);

                if (changingLayer)
                    Steamworks.SteamInput.DeactivateAllActionSetLayers(ConnectedControllers[0]);
            }
        }

        /// <summary>
        /// The calibration layer sits on top of the menu set; what it does is decided in
        /// SetSteamLayer.
        /// </summary>
        public void ActivateCalibrationLayer()
        {
            SetSteamLayer(menuCalibrationLayerHandle);
        }
        public void DeactivateCalibrationLayer()
        {
            UnsetSteamLayer(menuCalibrationLayerHandle);
        }


        /// <summary>
        /// Activated like the calibration layer; ActivateGameActions clears it when it switches the
        /// base set.
        /// </summary>
        public void ActivateRaceLayer()
        {
            SetSteamLayer(gameRaceActionLayerHandle);
        }

        public void DeactivateRaceLayer()
        {
            UnsetSteamLayer(gameRaceActionLayerHandle);
        }

        /// <summary>
        /// True while at least one registered source still needs the race layer. The count only
        /// tracks requests and does not turn the layer on itself.
        /// </summary>
        public bool RaceInputsLayerRequired => raceInputsLayerRequireSources.Count > 0;

        /// <summary>
        /// A set, so registering the same source twice counts once and a single Unregister removes
        /// it.
        /// </summary>
        HashSet<object> raceInputsLayerRequireSources = new HashSet<object>();

        public event Action OnLayersChanged;

        public void RegisterRaceLayerRequireSource(object source)
        {
            raceInputsLayerRequireSources.Add(source);
        }
        public void UnregisterRaceLayerRequireSource(object source)
        {
            raceInputsLayerRequireSources.Remove(source);
        }

        /// <summary>
        /// Reads the active layers of the first controller and activates the layer only if it is
        /// not already there. OnLayersChanged fires only when a change is actually made.
        /// </summary>
        private void SetSteamLayer(Steamworks.InputActionSetHandle_t layer)
        {
            if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                if (ConnectedControllers.Length == 0)
                    return;

                // Sized to the maximum count; GetActiveActionSetLayers fills it from the start and
                // leaves the other entries at their default.
                Steamworks.InputActionSetHandle_t[] currentLayers = new Steamworks.InputActionSetHandle_t[Steamworks.Constants.STEAM_INPUT_MAX_COUNT];
                Steamworks.SteamInput.GetActiveActionSetLayers(ConnectedControllers[0], currentLayers);

                if (currentLayers.Contains(layer))
                    return; //already activated

                Steamworks.SteamInput.ActivateActionSetLayer(ConnectedControllers[0], layer);
                OnLayersChanged?.Invoke();
            }
        }

        /// <summary>
        /// The mirror of SetSteamLayer: it deactivates only a layer that is active now and raises
        /// OnLayersChanged only in that case.
        /// </summary>
        private void UnsetSteamLayer(Steamworks.InputActionSetHandle_t layer)
        {
            if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                if (ConnectedControllers.Length == 0)
                    return;

                Steamworks.InputActionSetHandle_t[] activeActionSetLayers = new Steamworks.InputActionSetHandle_t[Steamworks.Constants.STEAM_INPUT_MAX_COUNT];
                Steamworks.SteamInput.GetActiveActionSetLayers(ConnectedControllers[0], activeActionSetLayers);

                if (!activeActionSetLayers.Contains(layer))
                    return; //already not activated

                Steamworks.SteamInput.DeactivateActionSetLayer(ConnectedControllers[0], layer);
                OnLayersChanged?.Invoke();
            }
        }

        /// <summary>
        /// Searches button actions only, so an analog action is never returned; gives null when no
        /// button wraps the given Unity action.
        /// </summary>
        public IInputAction FindByUnityAction(InputAction unityInputAction)
        {
            return buttonActions.FirstOrDefault(x => x.UnityInputAction == unityInputAction);
        }
    }
}
