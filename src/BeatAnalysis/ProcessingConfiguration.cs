namespace BeatAnalysis
{
	/// <summary>
	/// Inspector-edited settings for one step-by-step run of BeatAnalysisTesting: the band (Hz)
	/// that feeds the onset curve, the moving-median span (ms), the tempo range, the comb filter
	/// and the chart scale. The defaults are the values BeatAnalyzer uses.
	/// </summary>
	[System.Serializable]
	public class ProcessingConfiguration
	{
		public float consideredFrequenciesMin = 0;
		public float consideredFrequenciesMax = 1000;

		public float consideredMedianBackMiliseconds = 40;
		public float consideredMedianForwardMiliseconds = 40;

		public float consideredBpmsMin = 80;
		public float consideredBpmsMax = 200;
		public float combB0Coef = 1f;
		public float combAmCoef = -0.79f;
		public int combFftSize = 8;

		public float stationaritiesYRange = 1f;
	}
}
