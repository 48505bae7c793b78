/// <summary>
/// An immutable record of one stat change; the constructor takes the new value before the old one.
/// </summary>
public class StatChangeDetails<T>
{
	public T OldValue { get; }

	public T NewValue { get; }

	public T Change { get; }

	public StatChangeDetails(T newValue, T oldValue, T change)
	{
		NewValue = newValue;
		OldValue = oldValue;
		Change = change;
	}
}
