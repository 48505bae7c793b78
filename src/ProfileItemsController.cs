/// <summary>
/// Buttons controller specialised for ProfileItem, adding no members of its own.
/// </summary>
public class ProfileItemsController : BaseButtonsController<ProfileItem>
{
}
