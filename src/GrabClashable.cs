/// <summary>
/// A ClashableBase subtype with no members beyond the base class.
/// </summary>
public class GrabClashable : ClashableBase
{
}
