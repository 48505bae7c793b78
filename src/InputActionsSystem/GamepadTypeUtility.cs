using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;

namespace InputActionsSystem
{
    public static class GamepadTypeUtility
    {
        /// <summary>
        /// The icon family for the pad: None without a pad, PlayStation for DualShock and
        /// DualSense pads, Xbox for XInput pads and Unknown for any other.
        /// </summary>
        public static GamepadType GetGamepadType(this Gamepad gamepad)
        {
            switch (gamepad)
            {
                case null:
                    return GamepadType.None;
                case DualShockGamepad _:
                    return GamepadType.PlayStation;
                case XInputController _:
                    return GamepadType.Xbox;
                default:
                    return GamepadType.Unknown;
            }
        }
    }
}
