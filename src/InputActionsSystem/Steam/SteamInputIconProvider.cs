/*
 * Resolves the icon sprite or sprite-asset glyph for a Steam Input action. It asks Steam which
 * physical origins the action is bound to on the first controller, then passes the first origin,
 * with that controller's input type, to the InputManager singleton's gamepad icon provider.
 * Digital and analog handles need different Steam calls, so the public overloads wrap the handle
 * in a small behaviour object and share one private path per result type. Both paths return null
 * when the controller list is null or empty.
 */
using System.Linq;
using Steamworks;
using UnityEngine;

namespace InputActionsSystem.Steam
{
    public static class SteamInputIconProvider
    {
        public static Sprite GetSprite(InputHandle_t[] controllers, InputActionSetHandle_t actionSetHandle, InputDigitalActionHandle_t actionHandle)
        {
            return GetSprite(controllers, actionSetHandle, new DigitalHandleBehaviour(actionHandle));
        }

        public static Sprite GetSprite(InputHandle_t[] controllers, InputActionSetHandle_t actionSetHandle, InputAnalogActionHandle_t actionHandle)
        {
            return GetSprite(controllers, actionSetHandle, new AnalogHandleBehaviour(actionHandle));
        }

        public static SpriteAssetGlyphData GetSpriteAssetGlyphData(InputHandle_t[] controllers, InputActionSetHandle_t actionSetHandle, InputDigitalActionHandle_t actionHandle)
        {
            return GetSpriteAssetGlyphData(controllers, actionSetHandle, new DigitalHandleBehaviour(actionHandle));
        }

        public static SpriteAssetGlyphData GetSpriteAssetGlyphData(InputHandle_t[] controllers, InputActionSetHandle_t actionSetHandle, InputAnalogActionHandle_t actionHandle)
        {
            return GetSpriteAssetGlyphData(controllers, actionSetHandle, new AnalogHandleBehaviour(actionHandle));
        }

        static Sprite GetSprite(InputHandle_t[] controllers, InputActionSetHandle_t actionSetHandle, IActionHandleBehaviour actionHandleBehaviour)
        {
            if (controllers == null || controllers.Length == 0)
            {
                return null;
            }

            EInputActionOrigin[] origins = GetActionOrigins(controllers, actionSetHandle, actionHandleBehaviour);

            var controllerType = SteamInput.GetInputTypeForHandle(controllers[0]);

            // When the action has no bound origin the array is empty, and FirstOrDefault passes
            // the enum's zero value to the icon provider.
            return Singleton<InputManager>.GetInstance().GamepadIconsProvider.GetSprite(controllerType, origins.FirstOrDefault(), false);
        }

        static SpriteAssetGlyphData GetSpriteAssetGlyphData(InputHandle_t[] controllers, InputActionSetHandle_t actionSetHandle, IActionHandleBehaviour actionHandleBehaviour)
        {
            if (controllers == null || controllers.Length == 0)
            {
                return null;
            }

            EInputActionOrigin[] origins = GetActionOrigins(controllers, actionSetHandle, actionHandleBehaviour);

            var controllerType = SteamInput.GetInputTypeForHandle(controllers[0]);

            return Singleton<InputManager>.GetInstance().GamepadIconsProvider.GetSpriteAssetGlyphData(controllerType, origins.FirstOrDefault());
        }

        private static EInputActionOrigin[] GetActionOrigins(InputHandle_t[] controllers, InputActionSetHandle_t actionSetHandle, IActionHandleBehaviour actionHandleBehaviour)
        {
            // Steam fills this buffer and returns how many entries it wrote; at most eight origins
            // are requested.
            var origins = new EInputActionOrigin[8];
            int numOrigins = actionHandleBehaviour.GetActionOriginsCount(controllers[0], actionSetHandle, origins);

            // Trimming to the reported count drops the unused zero entries, so index 0 is a real
            // origin whenever one exists. Example: a digital action bound to one face button
            // returns 1 and leaves a one-element array.
            origins = origins.Take(numOrigins).ToArray();

            return origins;
        }

        /// <summary>
        /// Routes the origin query to Steam's digital-action variant.
        /// </summary>
        class DigitalHandleBehaviour : IActionHandleBehaviour
        {
            readonly InputDigitalActionHandle_t actionHandle;

            public DigitalHandleBehaviour(InputDigitalActionHandle_t actionHandle)
            {
                this.actionHandle = actionHandle;
            }

            public int GetActionOriginsCount(InputHandle_t inputHandle, InputActionSetHandle_t actionSetHandle, EInputActionOrigin[] origins)
            {
                return SteamInput.GetDigitalActionOrigins(inputHandle, actionSetHandle, actionHandle, origins);
            }
        }

        /// <summary>
        /// Routes the origin query to Steam's analog-action variant.
        /// </summary>
        class AnalogHandleBehaviour : IActionHandleBehaviour
        {
            readonly InputAnalogActionHandle_t actionHandle;

            public AnalogHandleBehaviour(InputAnalogActionHandle_t actionHandle)
            {
                this.actionHandle = actionHandle;
            }

            public int GetActionOriginsCount(InputHandle_t inputHandle, InputActionSetHandle_t actionSetHandle, EInputActionOrigin[] origins)
            {
                return SteamInput.GetAnalogActionOrigins(inputHandle, actionSetHandle, actionHandle, origins);
            }
        }

        /// <summary>
        /// Lets GetActionOrigins query origins without knowing whether the handle is digital or
        /// analog.
        /// </summary>
        private interface IActionHandleBehaviour
        {
            int GetActionOriginsCount(InputHandle_t inputHandle, InputActionSetHandle_t actionSetHandle, EInputActionOrigin[] origins);
        }
    }
}
