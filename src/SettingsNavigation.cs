/// <summary>
/// Closes ButtonsNavigation over IButton and adds no members of its own.
/// </summary>
public class SettingsNavigation : ButtonsNavigation<IButton> {}
