namespace InputActionsSystem
{
    /// <summary>
    /// The gamepad types the input actions tell apart when choosing between Unity's and Steam's
    /// readings; None means no gamepad is the active device.
    /// </summary>
    public static class SupportedGamepads
    {
        public const GamepadType None = GamepadType.None;
    }
}
