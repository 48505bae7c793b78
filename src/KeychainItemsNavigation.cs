/// <summary>
/// Buttons navigation specialized for KeychainItem tiles, with no added behavior.
/// </summary>
public class KeychainItemsNavigation : ButtonsNavigation<KeychainItem>
{
}
