/// <summary>
/// Button navigation over the main menu's buttons.
/// </summary>
public class MenuNavigation : ButtonsNavigation<MenuButton>
{
}
