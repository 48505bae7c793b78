/// <summary>
/// An IValueProvider that lets you add delegates that will run when the value changes
/// </summary>
public interface IObservableValueProvider<T> : IValueProvider<T> where T : class
{
    /// <summary>
    /// Handlers get both old and new values. OnChanged is a settable delegate, so assigning it with
    /// = replaces every other handler.
    /// </summary>
    public delegate void Change(T oldValue, T newValue);

    /// <summary>
    /// A subscribable event that occurs when setting different value to this value provider
    /// </summary>
    Change OnChanged { get; set; }
}
