/// <summary>
/// Binds the generic buttons navigation to IButton, adding no members of its own.
/// </summary>
public class UniversalButtonsNavigation : ButtonsNavigation<IButton> { }
