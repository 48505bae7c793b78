/*
 * Holds one value for each difficulty level, plus a flag that decides whether those per-difficulty
 * values are used at all. When the flag is off, every difficulty reads the normal value. The
 * implicit conversion lets config fields be written as a plain value, which fills all four slots.
 */
using System;
using UnityEngine;

[Serializable]
public class DifficultyBasedField<T>
{
	[SerializeField]
	private bool specifyValuePerDifficulty;

	[SerializeField]
	protected T easyDifficultyValue;

	[SerializeField]
	protected T normalDifficultyValue;

	[SerializeField]
	protected T hardDifficultyValue;

	[SerializeField]
	protected T hardcoreDifficultyValue;

	public DifficultyBasedField(T defaultValue)
	{
		easyDifficultyValue = defaultValue;
		normalDifficultyValue = defaultValue;
		hardDifficultyValue = defaultValue;
		hardcoreDifficultyValue = defaultValue;
	}

	public T GetValue(DifficultyLevel difficultyLevel)
	{
		// For example, with the flag off and Hard requested, this returns normalDifficultyValue
		// even if hardDifficultyValue differs.
		if (!specifyValuePerDifficulty)
		{
			return normalDifficultyValue;
		}
		// Any enum value other than the four named levels throws ArgumentOutOfRangeException.
		return difficultyLevel switch
		{
			DifficultyLevel.Easy => easyDifficultyValue, 
			DifficultyLevel.Normal => normalDifficultyValue, 
			DifficultyLevel.Hard => hardDifficultyValue, 
			DifficultyLevel.Hardcore => hardcoreDifficultyValue, 
			_ => throw new ArgumentOutOfRangeException(nameof(difficultyLevel)), 
		};
	}

	/// <summary>
	/// This leaves specifyValuePerDifficulty as it is.
	/// </summary>
	public void SetValueForAllDifficulties(T value)
	{
		easyDifficultyValue = value;
		normalDifficultyValue = value;
		hardDifficultyValue = value;
		hardcoreDifficultyValue = value;
	}

	public static implicit operator DifficultyBasedField<T>(T defaultValue)
	{
		return new DifficultyBasedField<T>(defaultValue);
	}
}
