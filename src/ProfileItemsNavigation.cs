/// <summary>
/// Buttons navigation specialised for ProfileItem, adding no members of its own.
/// </summary>
public class ProfileItemsNavigation : ButtonsNavigation<ProfileItem>
{
}
