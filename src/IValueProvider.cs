/// <summary>
/// A read-only interface to get some sort of value.
/// </summary>
public interface IValueProvider<T> where T : class
{
    /// <summary>
    /// T is a reference type, so GetValue can return null.
    /// </summary>
    T GetValue();
}
