namespace InputActionsSystem
{
    /// <summary>
    /// An analog action as the game consumes it: the stick value of IAnalogInput, together with the
    /// ID and the icon and label of IInputAction.
    /// </summary>
    public interface IAnalogInputAction : IAnalogInput, IInputAction
    {
    }
}
