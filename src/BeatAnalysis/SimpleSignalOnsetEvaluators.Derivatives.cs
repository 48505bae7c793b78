using System.Collections.Generic;

namespace BeatAnalysis {
	public partial class SimpleSignalOnsetEvaluators {
		/// <summary>
		/// First difference of an energy curve: each window's value minus the previous window's.
		/// The result has one value per window so it stays aligned with the windows; the first
		/// window has no predecessor and gets 0.
		/// </summary>
		public List<float> GetDerivatives(List<float> values) {
			List<float> derivatives = new List<float>(values.Count);
			for (int i = 0; i < values.Count; i++) {
				derivatives.Add(i == 0 ? 0 : values[i] - values[i - 1]);
			}
			return derivatives;
		}
	}
}
