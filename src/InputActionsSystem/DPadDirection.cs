/*
 * Enumerates the four directional pad directions.
 */
namespace InputActionsSystem
{
    public enum DPadDirection
    {
        Up,
        Down,
        Left,
        Right
    }
}
