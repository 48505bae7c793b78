/*
 * Presents one logical button backed by a Unity Input System action and one or more Steam Input
 * button actions. It reports from whichever source the selected input system type and active
 * gamepad call for. In Unity mode only the Unity action is used, with gamepad input allowed. In
 * UnitySteamHybrid mode the Unity action stays enabled for non-gamepad devices, while the Steam
 * actions handle the gamepad; those are created lazily on the first switch to that mode. Performed
 * merges events from both sources, while UnityPerformed and SteamPerformed fire for one source
 * only. Update and then LateUpdate must run each frame for Steam edge states to appear and clear.
 */
using System;
using System.Linq;
using InputActionsSystem.Steam;
using InputActionsSystem.Unity;
using Steamworks;
using UnityEngine;
using UnityEngine.InputSystem;

namespace InputActionsSystem.UnitySteamHybrid
{
    public class UniversalButtonAction : IButtonInputAction
    {
        readonly UnityButtonInputAction unityButtonInputAction;
        /// <summary>
        /// This factory runs once, on the first switch to UnitySteamHybrid, so no Steam objects are
        /// built before that mode is chosen.
        /// </summary>
        readonly Func<ISteamInputButtonAction[]> createSteamButtonInputActions;
        ISteamInputButtonAction[] steamButtonInputActions;

        InputSystemType inputSystemType;

        public UnityButtonInputAction UnityAction => unityButtonInputAction;
        public InputAction UnityInputAction => unityButtonInputAction.InputAction;
        public ISteamInputButtonAction[] SteamInputActions => steamButtonInputActions;
        public bool PauseSteam { get; set; }

        public string ActionID { get; }

        public bool WasPressedThisFrame
        {
            get
            {
                if (inputSystemType == InputSystemType.Unity || Singleton<InputManager>.GetInstance().ActiveGamepad == SupportedGamepads.None)
                {
                    return unityButtonInputAction.WasPressedThisFrame;
                }
                else if (inputSystemType == InputSystemType.UnitySteamHybrid)
                {
                    // With several Steam actions, for example a plain button and a stick-as-D-pad
                    // direction, the logical button reports true if any of them does.
                    return steamButtonInputActions.Any(x => x.WasPressedThisFrame);
                }

                return false;
            }
        }

        public bool WasReleasedThisFrame
        {
            get
            {
                if (inputSystemType == InputSystemType.Unity || Singleton<InputManager>.GetInstance().ActiveGamepad == SupportedGamepads.None)
                {
                    return unityButtonInputAction.WasReleasedThisFrame;
                }
                else if (inputSystemType == InputSystemType.UnitySteamHybrid)
                {
                    return steamButtonInputActions.Any(x => x.WasReleasedThisFrame);
                }

                return false;
            }
        }

        public bool IsPressed
        {
            get
            {
                if (inputSystemType == InputSystemType.Unity || Singleton<InputManager>.GetInstance().ActiveGamepad == SupportedGamepads.None)
                {
                    return unityButtonInputAction.IsPressed;
                }
                else if (inputSystemType == InputSystemType.UnitySteamHybrid)
                {
                    return steamButtonInputActions.Any(x => x.IsPressed);
                }

                return false;
            }
        }

        public event Action<ButtonInputContext> Performed;
        public event Action UnityPerformed;
        public event Action SteamPerformed;

        public UniversalButtonAction(
            string actionID,
            UnityButtonInputAction unityButtonInputAction,
            Func<ISteamInputButtonAction[]> createSteamButtonInputActions
        )
        {
            ActionID = actionID;
            this.unityButtonInputAction = unityButtonInputAction;
            this.createSteamButtonInputActions = createSteamButtonInputActions;

            // Unity events are forwarded for the object's whole life; whether they arrive depends
            // on the Unity action being enabled and on its gamepad filter.
            unityButtonInputAction.Performed += ctx => Performed?.Invoke(ctx);
            unityButtonInputAction.Performed += ctx => UnityPerformed?.Invoke();
        }

        public UniversalButtonAction(
            string actionID,
            UnityButtonInputAction unityButtonInputAction,
            Func<ISteamInputButtonAction> createSteamButtonInputAction
        ) : this(actionID, unityButtonInputAction, () => new[] { createSteamButtonInputAction() })
        {
        }

        public UniversalButtonAction(
            string actionID,
            InputAction unityInputAction,
            string steamActionId,
            Func<InputActionSetHandle_t> getActionSetHandle
        ) : this(actionID, 
            new UnityButtonInputAction(unityInputAction),
            () => new SteamButtonInputAction(steamActionId, getActionSetHandle()))
        {
        }

        public void SetInputSystemType(InputSystemType inputSystemType)
        {
            this.inputSystemType = inputSystemType;

            // Disabling first means a type other than Unity or UnitySteamHybrid leaves the Unity
            // callback unsubscribed; the Enable calls below add it back exactly once.
            unityButtonInputAction.Disable();

            if (inputSystemType == InputSystemType.Unity)
            {
                unityButtonInputAction.Enable();
                unityButtonInputAction.AllowGamepadInput();
            }
            else if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                // The null check makes creation and event wiring happen only once, so repeated
                // switches do not add duplicate handlers.
                if (steamButtonInputActions == null)
                {
                    steamButtonInputActions = createSteamButtonInputActions();

                    foreach (var steamButtonInputAction in steamButtonInputActions)
                    {
                        steamButtonInputAction.Performed += ctx => Performed?.Invoke(ctx);
                        steamButtonInputAction.Performed += ctx => SteamPerformed?.Invoke();
                    }
                }

                unityButtonInputAction.Enable();
                // Gamepad callbacks from Unity are filtered, so a gamepad press reaches Performed
                // only through the Steam actions.
                unityButtonInputAction.DisallowGamepadInput();

                // Steam actions are enabled on every switch to hybrid; after switching back to
                // Unity they stay enabled, but Update, LateUpdate and the properties ignore them.
                foreach (var steamButtonInputAction in steamButtonInputActions)
                {
                    steamButtonInputAction.Enable();
                }
            }
        }

        public void Update(InputHandle_t[] controllers)
        {
            if (steamButtonInputActions == null || inputSystemType != InputSystemType.UnitySteamHybrid)
            {
                return;
            }

            // Pausing skips both Update and LateUpdate, so the Steam states stay as last computed.
            if (PauseSteam)
            {
                return;
            }

            foreach (var steamButtonInputAction in steamButtonInputActions)
            {
                steamButtonInputAction.Update(controllers);
            }
        }

        public void LateUpdate()
        {
            if (steamButtonInputActions == null || inputSystemType != InputSystemType.UnitySteamHybrid)
            {
                return;
            }

            if (PauseSteam)
            {
                return;
            }

            foreach (var steamButtonInputAction in steamButtonInputActions)
            {
                steamButtonInputAction.LateUpdate();
            }
        }

        public Sprite GetSprite()
        {
            if (inputSystemType == InputSystemType.Unity || Singleton<InputManager>.GetInstance().ActiveGamepad == SupportedGamepads.None)
            {
                return unityButtonInputAction.GetSprite();
            }
            else if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                // Icons come from the first Steam action only.
                return steamButtonInputActions[0].GetSprite();
            }

            return null;
        }

        public SpriteAssetGlyphData GetSpriteAssetGlyphData()
        {
            if (inputSystemType == InputSystemType.Unity || Singleton<InputManager>.GetInstance().ActiveGamepad == SupportedGamepads.None)
            {
                return unityButtonInputAction.GetSpriteAssetGlyphData();
            }
            else if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                return steamButtonInputActions[0].GetSpriteAssetGlyphData();
            }

            return null;
        }

        public string GetDisplayString()
        {
            if (inputSystemType == InputSystemType.Unity || Singleton<InputManager>.GetInstance().ActiveGamepad == SupportedGamepads.None)
            {
                return unityButtonInputAction.GetDisplayString();
            }
            else if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                // Steam bindings have no text label here, so a question mark is shown; unhandled
                // types get an empty string.
                return "?";
            }

            return "";
        }
    }
}
