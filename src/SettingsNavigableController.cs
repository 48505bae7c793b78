/// <summary>
/// Closes BaseButtonsController over IButton and adds no members.
/// </summary>
public class SettingsNavigableController : BaseButtonsController<IButton> {}
