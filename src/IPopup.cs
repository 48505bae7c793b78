/// <summary>
/// Declares a popup with buttons that is shown through an inputs dispatcher, can be hidden, and can
/// be toggled interactable.
/// </summary>
public interface IPopup
{
    IButton[] Buttons { get; }
    void Show(InputsDispatcher inputsDispatcher);
    void Hide();
    void SetInteractable(bool interactable);
}
