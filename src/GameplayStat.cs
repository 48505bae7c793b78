/*
 * Holds a value of any type and raises OnChanged with the new value only when a set actually
 * changes it.
 */
using System;

public class GameplayStat<T>
{
    public T Value { get; private set; }
    
    public event Action<T> OnChanged;

    public virtual void SetValue(T newValue)
    {
        // Equal values return early, so setting the same value, or resetting an already-default
        // value, notifies no listener.
        if (Equals(Value, newValue))
            return;

        Value = newValue;
        OnChanged?.Invoke(Value);
    }

    public void Reset() => SetValue(default);

    public override string ToString() => Value.ToString();
}
