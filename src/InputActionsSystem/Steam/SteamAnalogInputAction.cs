/*
 * Reads one Steam Input analog action as a Vector2 from the first connected controller each frame,
 * and looks up its icon. InitializeSteamInput supplies the action set handle, which is used only
 * for icons. Enable resolves the action handle by id, and Update then polls it; while disabled,
 * Value stays zero.
 */
using Steamworks;
using UnityEngine;

namespace InputActionsSystem.Steam
{
    public class SteamAnalogInputAction : IAnalogInput, ISteamInputAction
    {
        readonly string steamInputActionId;

        InputActionSetHandle_t actionSetHandle;
        InputAnalogActionHandle_t actionHandle;
        InputHandle_t[] controllers;

        bool enabled;

        public Vector2 Value { get; private set; }
        public string Name { get; }

        public SteamAnalogInputAction(string steamInputActionId)
        {
            this.steamInputActionId = steamInputActionId;
            this.Name = steamInputActionId;
        }

        public void InitializeSteamInput(InputActionSetHandle_t actionSetHandle)
        {
            this.actionSetHandle = actionSetHandle;
        }

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;

            // The handle is resolved on each Enable that actually enables, so Steam Input must
            // already be set up by then.
            actionHandle = SteamInput.GetAnalogActionHandle(steamInputActionId);
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            enabled = false;
        }

        public void Update(InputHandle_t[] controllers)
        {
            // Controllers are stored even while disabled, so the icon lookups always see the
            // latest list.
            this.controllers = controllers;
            Value = Vector2.zero;

            if (!enabled)
            {
                return;
            }

            if (controllers.Length > 0)
            {
                // Only the first controller is read; any others are ignored.
                var handle = controllers[0];
                var actionData = SteamInput.GetAnalogActionData(handle, actionHandle);

                Value = new Vector2(actionData.x, actionData.y);
            }
            else
            {
                Value = Vector2.zero;
            }
        }

        public Sprite GetSprite()
        {
            return SteamInputIconProvider.GetSprite(controllers, actionSetHandle, actionHandle);
        }

        public SpriteAssetGlyphData GetSpriteAssetGlyphData()
        {
            return SteamInputIconProvider.GetSpriteAssetGlyphData(controllers, actionSetHandle, actionHandle);
        }
    }
}
