/*
 * Holds a fixed pair of frequency bounds and an optional contribution function, used as entries of
 * the default config's ranges.
 */
using System;

namespace BeatAnalysis {
	public class FrequencyRange {
		public float ConsideredFrequenciesMin { get; }
		public float ConsideredFrequenciesMax { get; }
		/// <summary>
		/// Null when the constructor argument is omitted.
		/// </summary>
		public Func<float, float> GetFrequencyContribution { get; }

		public FrequencyRange(float consideredFrequenciesMin, float consideredFrequenciesMax, Func<float, float> getFrequencyContribution = null) {
			this.ConsideredFrequenciesMin = consideredFrequenciesMin;
			this.ConsideredFrequenciesMax = consideredFrequenciesMax;
			this.GetFrequencyContribution = getFrequencyContribution;
		}
	}
}
