/// <summary>
/// Declares a parameterless action.
/// </summary>
public interface ISimpleAction
{
    void Perform();
}
