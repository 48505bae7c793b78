/// <summary>
/// Declares a setting that can be hidden.
/// </summary>
public interface IHideableSetting
{
    void Hide();
}
