/// <summary>
/// A ClashableBase subtype that adds nothing to the base class.
/// </summary>
public class DefaultClashable : ClashableBase
{
}
