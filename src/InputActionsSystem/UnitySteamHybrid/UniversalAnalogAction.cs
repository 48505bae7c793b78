/*
 * Combines a Unity Input System stick and a Steam Input stick into one analog action and chooses
 * which to read by the selected input system type. Unity is read when the type is Unity or no
 * gamepad is active. In UnitySteamHybrid with a gamepad, Steam is read; any other type yields zero
 * or empty results. Only the Steam side needs the per-frame Update, and InitializeSteam supplies
 * its action set handle for icons.
 */
using InputActionsSystem.Steam;
using InputActionsSystem.Unity;
using Steamworks;
using UnityEngine;

namespace InputActionsSystem.UnitySteamHybrid
{
    public class UniversalAnalogAction : IAnalogInputAction
    {
        private readonly UnityAnalogInputAction unityAction;
        private readonly SteamAnalogInputAction steamAction;

        private InputSystemType inputSystemType;

        public string ActionID { get; }
        public SteamAnalogInputAction SteamInputAction => steamAction;
        /// <summary>
        /// When true, Update skips Steam polling, so the Steam value stays at its last reading.
        /// </summary>
        public bool PauseSteam { get; set; }

        public Vector2 Value
        {
            get
            {
                if (inputSystemType == InputSystemType.Unity || Singleton<InputManager>.GetInstance().ActiveGamepad == SupportedGamepads.None)
                {
                    return unityAction.Value;
                }

                if (inputSystemType == InputSystemType.UnitySteamHybrid)
                {
                    return steamAction.Value;
                }

                return Vector2.zero;
            }
        }

        /// <summary>
        /// The raw Steam reading, regardless of the selected type or active gamepad.
        /// </summary>
        public Vector2 SteamValue => steamAction.Value;

        public UniversalAnalogAction(
            string actionID,
            UnityAnalogInputAction unityAction,
            SteamAnalogInputAction steamAction
        )
        {
            ActionID = actionID;
            this.unityAction = unityAction;
            this.steamAction = steamAction;
        }

        public void SetInputSystemType(InputSystemType inputSystemType)
        {
            // Repeated calls with the same type do nothing.
            if (this.inputSystemType == inputSystemType)
            {
                return;
            }

            this.inputSystemType = inputSystemType;

            // The Steam action is enabled only here and nothing here disables it; after switching
            // away, Update still polls it but Value no longer returns it.
            if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                steamAction.Enable();
            }
        }

        public void InitializeSteam(InputActionSetHandle_t actionSetHandle)
        {
            steamAction.InitializeSteamInput(actionSetHandle);
        }

        public void Update(InputHandle_t[] controllers)
        {
            if (PauseSteam)
            {
                return;
            }

            steamAction.Update(controllers);
        }

        public Sprite GetSprite()
        {
            if (inputSystemType == InputSystemType.Unity || Singleton<InputManager>.GetInstance().ActiveGamepad == SupportedGamepads.None)
            {
                return unityAction.GetSprite();
            }
            else if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                return steamAction.GetSprite();
            }

            return null;
        }

        public SpriteAssetGlyphData GetSpriteAssetGlyphData()
        {
            if (inputSystemType == InputSystemType.Unity || Singleton<InputManager>.GetInstance().ActiveGamepad == SupportedGamepads.None)
            {
                return unityAction.GetSpriteAssetGlyphData();
            }
            else if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                return steamAction.GetSpriteAssetGlyphData();
            }

            return null;
        }

        public string GetDisplayString()
        {
            if (inputSystemType == InputSystemType.Unity || Singleton<InputManager>.GetInstance().ActiveGamepad == SupportedGamepads.None)
            {
                return unityAction.GetDisplayString();
            }
            else if (inputSystemType == InputSystemType.UnitySteamHybrid)
            {
                // Steam input has no text label here, so a question mark is shown; unhandled types
                // get an empty string.
                return "?";
            }

            return "";
        }
    }
}
