/*
 * Tracks a Steam Input digital action on the first controller as a per-frame button. Update
 * derives the pressed, press-edge and release-edge states and raises Performed on each press edge.
 * LateUpdate clears the edges so they last only one frame. After Steam reports the action
 * inactive, edges are suppressed until the button is seen released, so a button held across that
 * period does not count as a new press.
 */
using System;
using Steamworks;
using UnityEngine;

namespace InputActionsSystem.Steam
{
    public class SteamButtonInputAction : ISteamInputButtonAction
    {
        readonly string steamInputActionId;

        InputActionSetHandle_t actionSetHandle;
        InputDigitalActionHandle_t actionHandle;
        bool pressedLastFrame;

        bool enabled;

        InputHandle_t[] controllers;

        /// <summary>
        /// Set when Steam reports the action inactive; cleared once the button reads released while
        /// active.
        /// </summary>
        bool needsRestartAfterBeingInactive;

        public event Action<ButtonInputContext> Performed;

        public bool WasPressedThisFrame { get; private set; }
        public bool WasReleasedThisFrame { get; private set; }
        public bool IsPressed { get; private set; }

        public string Name { get; }

        public SteamButtonInputAction(string steamInputActionId, InputActionSetHandle_t actionSetHandle)
        {
            this.steamInputActionId = steamInputActionId;
            this.actionSetHandle = actionSetHandle;
            this.Name = steamInputActionId;
        }

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;

            actionHandle = SteamInput.GetDigitalActionHandle(steamInputActionId);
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
            this.controllers = controllers;

            WasPressedThisFrame = false;
            WasReleasedThisFrame = false;

            if (!enabled)
            {
                IsPressed = false;
                return;
            }

            // With no controllers the data is built as inactive and unpressed, so the inactive
            // branch below handles that case as well.
            var actionData = controllers.Length > 0 ? SteamInput.GetDigitalActionData(controllers[0], actionHandle) : new InputDigitalActionData_t { bActive = 0, bState = 0 };

            bool isActive = actionData.bActive != 0;
            if (!isActive)
            {
                needsRestartAfterBeingInactive = true;
                // Returning here leaves IsPressed and pressedLastFrame as they were.
                return;
            }

            IsPressed = controllers.Length > 0 ? actionData.bState != 0 : false;

            if (needsRestartAfterBeingInactive)
            {
                // The release frame itself still returns without edges; edge detection resumes on
                // the next Update.
                bool wasReleased = actionData.bState == 0;
                if (wasReleased)
                {
                    needsRestartAfterBeingInactive = false;
                }

                return;
            }

            if (IsPressed && !pressedLastFrame)
            {
                WasPressedThisFrame = true;
                // Fires once per press, from inside Update; (false, true) follows the
                // (isThumbstick, isGamepad) order used by UnityButtonInputAction.
                Performed?.Invoke(new ButtonInputContext(false, true));
            }
            else if (!IsPressed && pressedLastFrame)
            {
                WasReleasedThisFrame = true;
            }

            pressedLastFrame = IsPressed;
        }

        public void LateUpdate()
        {
            WasPressedThisFrame = false;
            WasReleasedThisFrame = false;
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
