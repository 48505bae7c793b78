/// <summary>
/// Button controller specialized for KeychainItem tiles, with no added behavior.
/// </summary>
public class KeychainItemsController : BaseButtonsController<KeychainItem>
{
}
