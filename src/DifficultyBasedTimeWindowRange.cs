/*
 * A difficulty-based RangedFloat whose Validate sets rangeMin and rangeMax on all four difficulty
 * values to -0.2 and 0.2. Validate also runs in the constructor.
 */
using System;
using UnityEngine;

[Serializable]
public class DifficultyBasedTimeWindowRange : DifficultyBasedField<RangedFloat>
{
	public DifficultyBasedTimeWindowRange(RangedFloat defaultValue)
		: base(defaultValue)
	{
		Validate();
	}

	public void Validate()
	{
		// Only the range bounds are written here; minValue and maxValue keep whatever was set.
		easyDifficultyValue.rangeMin = (normalDifficultyValue.rangeMin = (hardDifficultyValue.rangeMin = (hardcoreDifficultyValue.rangeMin = -0.2f)));
		easyDifficultyValue.rangeMax = (normalDifficultyValue.rangeMax = (hardDifficultyValue.rangeMax = (hardcoreDifficultyValue.rangeMax = 0.2f)));
	}
}
