/*
 * An integer stat that supports increments and reports the old value, the new value and their
 * difference on every set.
 */
using System;

public class IntGameplayStat : GameplayStat<int>
{
	public event Action<StatChangeDetails<int>> OnChanged;

	public void Add(int valueToAdd)
	{
		SetValue(Value + valueToAdd);
	}

	public override void SetValue(int newValue)
	{
		// For example, setting 5 over 3 reports a change of 2; the event fires even when the value
		// stays the same.
		int value = Value;
		base.SetValue(newValue);
		this.OnChanged?.Invoke(new StatChangeDetails<int>(newValue, value, newValue - value));
	}
}
