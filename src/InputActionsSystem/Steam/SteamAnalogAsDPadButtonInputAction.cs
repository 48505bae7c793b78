/*
 * Turns an analog stick into one virtual D-pad button. A separate Steam navigate button supplies
 * the press and release timing, and the stick's angle decides whether that press counts for the
 * configured direction. Because the direction is tested at read time, an instance reports the
 * press only while the stick points its way. Update forwards to both wrapped actions and
 * LateUpdate to the button. Enable and Disable only hook and unhook the button's Performed event.
 */
using System;
using Steamworks;
using UnityEngine;

namespace InputActionsSystem.Steam
{
    public class SteamAnalogAsDPadButtonInputAction : ISteamInputButtonAction
    {
        readonly SteamAnalogInputAction directionAction;
        readonly SteamButtonInputAction navigateDirectionAction;
        readonly DPadDirection dPadDirection;

        bool enabled;

        public event Action<ButtonInputContext> Performed;

        /// <summary>
        /// Each state is the navigate button's own state filtered by the stick direction at the
        /// moment of the read, not at the moment of the press.
        /// </summary>
        public bool WasPressedThisFrame => navigateDirectionAction.WasPressedThisFrame && GetCurrentDirection() == dPadDirection;
        public bool WasReleasedThisFrame => navigateDirectionAction.WasReleasedThisFrame && GetCurrentDirection() == dPadDirection;
        public bool IsPressed => navigateDirectionAction.IsPressed && GetCurrentDirection() == dPadDirection;

        public string Name { get; }

        public SteamAnalogAsDPadButtonInputAction(SteamAnalogInputAction directionAction, SteamButtonInputAction navigateDirectionAction, DPadDirection dPadDirection)
        {
            this.directionAction = directionAction;
            this.navigateDirectionAction = navigateDirectionAction;
            this.dPadDirection = dPadDirection;
            Name = $"{directionAction}_AsDPad";
        }

        public void Enable()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;

            navigateDirectionAction.Performed += NavigateDirectionAction_Performed;
        }

        public void Disable()
        {
            if (!enabled)
            {
                return;
            }
            enabled = false;

            navigateDirectionAction.Performed -= NavigateDirectionAction_Performed;
        }

        public void Update(InputHandle_t[] controllers)
        {
            // The stick is refreshed before the button, so when the button raises Performed inside
            // its own Update, the handler sees this frame's direction.
            directionAction.Update(controllers);
            navigateDirectionAction.Update(controllers);
        }

        public void LateUpdate()
        {
            navigateDirectionAction.LateUpdate();
        }

        void NavigateDirectionAction_Performed(ButtonInputContext obj)
        {
            // A centred stick is rejected here, so a press with no deflection raises nothing; the
            // event arguments follow the (isThumbstick, isGamepad) order used by
            // UnityButtonInputAction.
            bool isPressDown = directionAction.Value.magnitude > 0;
            bool isDirectionCorrect = dPadDirection == GetCurrentDirection();

            if (isPressDown && isDirectionCorrect)
            {
                Performed?.Invoke(new(true, true));
            }
        }

        DPadDirection GetCurrentDirection()
        {
            // SignedAngle from the stick to the right axis, shifted by 180, puts right at 180, up
            // at 90 and down at 270. Example: (1,1) gives -45+180=135, which falls in Right;
            // (-1,1) gives -135+180=45, which is Up; (-1,-1) gives 135+180=315, which is Left.
            var angle = Vector2.SignedAngle(directionAction.Value, Vector2.right) + 180f;

            DPadDirection dPadDirection;
            if (angle >= 45 && angle < 135)
            {
                dPadDirection = DPadDirection.Up;
            }
            else if (angle >= 135f && angle < 225)
            {
                dPadDirection = DPadDirection.Right;
            }
            else if (angle >= 225 && angle < 315)
            {
                dPadDirection = DPadDirection.Down;
            }
            else
            {
                dPadDirection = DPadDirection.Left;
            }

            return dPadDirection;
        }

        public Sprite GetSprite()
        {
            return navigateDirectionAction.GetSprite();
        }

        public SpriteAssetGlyphData GetSpriteAssetGlyphData()
        {
            return navigateDirectionAction.GetSpriteAssetGlyphData();
        }
    }
}
