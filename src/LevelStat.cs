/*
 * Bundles three optional callbacks for one statistic: a one-time subscription, a per-level start
 * hook and a reset. Each method invokes its callback only when it is non-null.
 */
using System;

public class LevelStat
{
	private readonly Action onGameplayStart;

	private readonly Action onLevelStart;

	private readonly Action reset;

	public LevelStat(Action onGameplayStart, Action onLevelStart, Action reset)
	{
		this.onGameplayStart = onGameplayStart;
		this.onLevelStart = onLevelStart;
		this.reset = reset;
	}

	public void OnGameplayStart()
	{
		onGameplayStart?.Invoke();
	}

	public void OnLevelStart()
	{
		onLevelStart?.Invoke();
	}

	public void Reset()
	{
		reset?.Invoke();
	}
}
