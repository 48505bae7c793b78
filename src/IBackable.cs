/// <summary>
/// Exposes a single Back call that returns a bool to its caller.
/// </summary>
public interface IBackable
{
    bool Back();
}
