/// <summary>
/// Binds the generic buttons controller to IButton, adding no members of its own.
/// </summary>
public class UniversalButtonsController : BaseButtonsController<IButton> { }
