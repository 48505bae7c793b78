/// <summary>
/// Generic controller over a button set: tracks selection and applies hover and press state.
/// </summary>
public interface IButtonsController<IButton>
{
    public IButton SelectedButton { get; }

    public IButton[] Buttons { get; }

    public void SelectButton(IButton targetButton);

    public void UpdateState(IButton hoveredButton, bool pressed);
}
