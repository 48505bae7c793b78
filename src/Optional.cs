/// <summary>
/// A value that may be absent, including for value types: a null Optional means none, so a
/// default of 0 or false can be told apart from no default.
/// </summary>
public class Optional<T>
{
    public T Value { get; }

    public Optional(T value)
    {
        Value = value;
    }
}
