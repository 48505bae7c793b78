namespace InputActionsSystem
{
    /// <summary>
    /// A button action as the game consumes it: press state and the Performed event of IButtonInput,
    /// together with the ID and the icon and label of IInputAction.
    /// </summary>
    public interface IButtonInputAction : IButtonInput, IInputAction
    {
    }
}
