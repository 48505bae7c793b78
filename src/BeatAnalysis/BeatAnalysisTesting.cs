/*
 * Test harness for beat detection that runs the mass test on Start and then pauses the editor; the
 * inspector buttons trigger the same runs by hand. The mass test analyzes every clip in
 * massTestingClips with each BeatAnalyzer config in its list. It compares the detected BPM and
 * normalized offset with reference values from a JSON text asset and logs one line per clip,
 * tinting errors beyond tolerance. The private Process overload runs a stage-by-stage pipeline on
 * one clip, logs timings and charts the results.
 */
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using MibeNo.Utility;
using Debug = UnityEngine.Debug;

namespace BeatAnalysis
{
	using GenerateSignalDelegate = BeatAnalysisOperations.GenerateSignalDelegate;
	using BeatOffsetDetectionResult = BeatAnalysisOperations.BeatOffsetDetectionResult;

	public class BeatAnalysisTesting : MonoBehaviour
	{
		[SerializeField] private RawImage graphImage;
		[SerializeField] private ChartBoard chartBoard;
		[SerializeField] private float secondsToDraw = 2f;

		[Space] [SerializeField] private AudioClip testClip;

		[SerializeField]
		private List<ProcessingConfiguration> configurations;

		/// <summary>
		/// Each clip's name must equal a filename, without its extension, in
		/// correctConfigurationsFile.
		/// </summary>
		[Space] [SerializeField] private AudioClip[] massTestingClips;
		/// <summary>
		/// JSON with a root "configurations" array whose entries hold filename, bpm and offset.
		/// </summary>
		[SerializeField] private TextAsset correctConfigurationsFile;

		private Texture2D graphTexture;

		private ProfilerMarker profilerMarker = new ProfilerMarker(ProfilerCategory.Scripts, "Beat analysis");



		private void Start()
		{
			Process();
			Debug.Break();
		}


		[Button]
		public void Process()
		{
			RunMassTests();
		}

		[Button]
		public void TestBeatAnalyzer()
		{
			BeatAnalyzer analyzer = new BeatAnalyzer();
			BeatAnalyzer.AnalysisResult analysisResult = analyzer.Analyze(testClip, null);
			Debug.Log(
				$"Result - BPM: {analysisResult.DetectedBPM:0.000}  Offset: {analysisResult.DetectedNormalizedOffset:0.000}  Analysis duration: {analysisResult.AnalysisDuration:0.000}");
		}

		[Button]
		public void RunMassTests()
		{
			Stopwatch stopwatch = Stopwatch.StartNew();

			var correctConfigurations = ReadJsonConfigurations(correctConfigurationsFile.text);

			// Each clip maps to the first reference entry whose filename minus extension equals
			// the clip name; if nothing matches, the value is null, so every clip needs an entry.
			Dictionary<AudioClip, SongConfiguration> clipCorrectConfigurations = massTestingClips.ToDictionary(x => x,
				x => correctConfigurations.Find(c => Path.GetFileNameWithoutExtension(c.filename) == x.name));

			// BPM error is tolerated up to 0.02 BPM and offset error up to 0.1 of a beat; larger
			// errors are colored, reaching full red at twice the tolerance.
			float tolerableBpmError = 0.02f;
			float tolerableBeatOffsetError = 0.1f;

			BeatAnalysisOperations.GenerateSignalDelegate generateSineSignal = (beatProgress) =>
				Mathf.Abs(0.5f - (beatProgress % 1f)) * 2;

			// Each config in this list gets its own analysis pass and log block, labeled by its
			// index here.
			List<BeatAnalyzer.AnalysisConfig> configs = new List<BeatAnalyzer.AnalysisConfig>()
			{
				BeatAnalyzer.CreateDefaultConfig()
			};

			foreach (BeatAnalyzer.AnalysisConfig analysisConfig in configs)
			{
				Dictionary<AudioClip, BeatAnalyzer.AnalysisResult> clipAnalysisResults =
					new Dictionary<AudioClip, BeatAnalyzer.AnalysisResult>();
				foreach (AudioClip clip in massTestingClips)
				{
					BeatAnalyzer analyzer = new BeatAnalyzer();
					BeatAnalyzer.AnalysisResult analysisResult = analyzer.Analyze(clip, null, -1f, -1f, analysisConfig);
					clipAnalysisResults[clip] = analysisResult;
				}

				Dictionary<AudioClip, (float bpmError, float offsetError)> clipCalculatedErrors =
					new Dictionary<AudioClip, (float bpmError, float offsetError)>();
				foreach (var clipToAnalysisResult in clipAnalysisResults)
				{
					float bpmError = clipToAnalysisResult.Value.DetectedBPM -
					                 clipCorrectConfigurations[clipToAnalysisResult.Key].bpm;
					// Offsets are fractions of a beat, so the difference is wrapped into the
					// half-beat range around zero: detected 0.95 against reference 0.05 gives
					// Mod(1.4, 1) - 0.5 = -0.1, not 0.9.
					float offsetError =
						MathUtility.Mod(
							clipToAnalysisResult.Value.DetectedNormalizedOffset -
							clipCorrectConfigurations[clipToAnalysisResult.Key].normalizedOffset + .5f, 1f) - .5f;
					clipCalculatedErrors[clipToAnalysisResult.Key] = (bpmError, offsetError);
				}

				// The reported duration is the time since RunMassTests began, so it includes JSON
				// parsing and any earlier config passes.
				Debug.Log(
					$"Mass testing result (config: {configs.IndexOf(analysisConfig)}  duration: {stopwatch.Elapsed.TotalSeconds:0.000}s):\n" +
					string.Join("\n", massTestingClips.Select(clip =>
					{
						float correctBpm = clipCorrectConfigurations[clip].bpm;
						float detectedBpm = clipAnalysisResults[clip].DetectedBPM;
						float bpmError = clipCalculatedErrors[clip].bpmError;

						float correctOffset = clipCorrectConfigurations[clip].normalizedOffset;
						float detectedOffset = clipAnalysisResults[clip].DetectedNormalizedOffset;
						float offsetError = clipCalculatedErrors[clip].offsetError;

						// A BPM error of 0.03 against a tolerance of 0.02 gives an InverseLerp of
						// 0.5, a color halfway from yellow to red.
						string bpmErrorColor = GetErrorColorHex(Mathf.Abs(bpmError), Mathf.Abs(tolerableBpmError),
							Mathf.Abs(tolerableBpmError * 2));
						string bpmErrorString = Mathf.Abs(bpmError) > tolerableBpmError
							? $"<color={bpmErrorColor}>{bpmError:0.00}</color>"
							: $"{bpmError:0.00}";
						string bpmString =
							$"Detected BPM: {detectedBpm:0.00}  Original BPM: {correctBpm:0.00}  BPM Error: {bpmErrorString}";

						string offsetErrorColor = GetErrorColorHex(Mathf.Abs(offsetError),
							Mathf.Abs(tolerableBeatOffsetError), Mathf.Abs(tolerableBeatOffsetError * 2));
						string offsetErrorString = Mathf.Abs(offsetError) > tolerableBeatOffsetError
							? $"<color={offsetErrorColor}>{offsetError:0.00}</color>"
							: $"{offsetError:0.00}";
						string offsetString =
							$"Detected Offset: {detectedOffset:0.00}  Original Offset: {correctOffset:0.00}  Offset Error: {offsetErrorString}";

						return $"{clip.name.PadRight(50)} -  {bpmString}  -  {offsetString}";
					}))
				);
			}
		}


		/// <summary>
		/// Maps errorValue between errorStartValue and errorMaxValue onto a yellow-to-red blend,
		/// clamped at both ends by InverseLerp. Returns it as a #-prefixed hex RGB string for a
		/// rich-text color tag.
		/// </summary>
		private static string GetErrorColorHex(float errorValue, float errorStartValue, float errorMaxValue)
		{
			Color errorColor = Color.Lerp(Color.yellow, Color.red,
				Mathf.InverseLerp(errorStartValue, errorMaxValue, errorValue));
			return $"#{ColorUtility.ToHtmlStringRGB(errorColor)}";
		}

		private List<SongConfiguration> ReadJsonConfigurations(string jsonText)
		{
			List<SongConfiguration> configurations = new List<SongConfiguration>();
			// Each entry's "offset" value becomes the normalized offset compared against
			// detection.
			JArray configurationsJson = (JArray)JObject.Parse(jsonText)["configurations"];
			foreach (JToken configurationJson in configurationsJson)
			{
				SongConfiguration configuration = new SongConfiguration((string)configurationJson["filename"],
					(float)configurationJson["bpm"], (float)configurationJson["offset"]);
				configurations.Add(configuration);
			}

			return configurations;
		}

		/// <summary>
		/// Reference values for one song: its file name, its BPM, and its beat offset as a fraction
		/// of a beat.
		/// </summary>
		private class SongConfiguration
		{
			public string filename;
			public float bpm;
			public float normalizedOffset;

			public SongConfiguration(string filename, float bpm, float normalizedOffset)
			{
				this.filename = filename;
				this.bpm = bpm;
				this.normalizedOffset = normalizedOffset;
			}
		}


		/// <summary>
		/// Pipeline on one clip: first-channel mono, windowed stationarities in one frequency
		/// range, moving-median denoising, coarse then fine BPM search on upsampled copies, and
		/// beat offset matching, then charts of the first secondsToDraw seconds.
		/// </summary>
		private void Process(AudioClip clip, ProcessingConfiguration processingConfiguration)
		{
			// Converts durations to rounded sample counts at a given rate, so 200 ms at 100 Hz
			// gives 20.
			int SecondsToSamplesCount(float seconds, int frequency) => Mathf.RoundToInt(seconds * frequency);

			int MilisecondsToSamplesCount(float miliseconds, int frequency) =>
				SecondsToSamplesCount(miliseconds / 1000f, frequency);

			Stopwatch stopwatch = Stopwatch.StartNew();

			// Get raw data
			float[] samples = new float[clip.samples * clip.channels];
			clip.GetData(samples, 0);

			Log("Get audio data");

			// Convert to mono
			float[] monoSignal = BeatAnalysisOperations.ConvertIntoMonoUseLeftChannel(samples, clip.channels);

			Log("Convert to mono");

			// Calculate complex dimension
			ComplexDimensionCalculator.CalculationResult stationaritiesData = new ComplexDimensionCalculator()
				.Calculate(monoSignal, clip.frequency,
					new List<ComplexDimensionCalculator.CalculationFrequencyRange>()
					{
						new FrequencyRange(processingConfiguration.consideredFrequenciesMin,
							processingConfiguration.consideredFrequenciesMax)
					},
					() => { });

			float[] signal = stationaritiesData.CalculatedStationaritiesPerFreqRange[0].stationarities;

			// The stationarity rate follows from how much shorter the output is than the input:
			// 1000 values from 441000 samples at 44100 Hz give 100 Hz.
			int stationaritiesFrequency =
				Mathf.RoundToInt((float)signal.Length / (float)monoSignal.Length * clip.frequency);

			Log("Window stationarities calculated");

			// Calculate median filter
			float[] medianSignal = new SignalOperations().CalculateMovingMedian(signal,
				MilisecondsToSamplesCount(processingConfiguration.consideredMedianBackMiliseconds,
					stationaritiesFrequency),
				MilisecondsToSamplesCount(processingConfiguration.consideredMedianForwardMiliseconds,
					stationaritiesFrequency));

			// Apply median correction
			float[] denoisedSignal = new SignalOperations().MedianCorrection(signal, medianSignal);

			// Upsample signal by duplication
			int fixedSignalUpsample = 6;
			// Copies the raw stationarities, not the denoised ones, six times each, so the coarse
			// search is told six times the stationarity rate; the 40-fold copy below feeds the
			// detailed search the same way.
			float[] upsampledSignal = new float[signal.Length * fixedSignalUpsample];
			for (int i = 0; i < signal.Length; i++)
			{
				for (int j = 0; j < fixedSignalUpsample; j++)
				{
					upsampledSignal[i * fixedSignalUpsample + j] = signal[i];
				}
			}

			// Upsample signal for bpm combing search by duplication
			int combUpsample = 40;
			float[] combUpsampledSignal = new float[signal.Length * combUpsample];
			for (int i = 0; i < signal.Length; i++)
			{
				for (int j = 0; j < combUpsample; j++)
				{
					combUpsampledSignal[i * combUpsample + j] = signal[i];
				}
			}


			Log("Signals upsampled");


			// The loop adds minBpm while minBpm + 1 stays within max + 0.01, so a range of 60 to
			// 180 yields 60 through 179.
			HashSet<float> initialTestedBpms = new HashSet<float>();
			for (float minBpm = processingConfiguration.consideredBpmsMin;
			     minBpm + 1f <= processingConfiguration.consideredBpmsMax + 0.01;
			     minBpm++)
			{
				initialTestedBpms.Add(minBpm);
			}

			// Coarse search over the configured range, returning a score per BPM; only the
			// highest-scoring BPM is kept.
			Dictionary<float, float> bpmSearchResults = new SignalOperations().SearchBpm(
				upsampledSignal,
				stationaritiesFrequency * fixedSignalUpsample,
				processingConfiguration.combB0Coef, processingConfiguration.combAmCoef,
				processingConfiguration.consideredBpmsMin, processingConfiguration.consideredBpmsMax,
				1);

			KeyValuePair<float, float>[] topBpms = bpmSearchResults.OrderByDescending(x => x.Value)
				.Take(1)
				.ToArray();

			Log("Initial bpm search finished");

			HashSet<float> testedBpms = new HashSet<float>();

			const float bpmSearchStep = 0.01f;
			foreach (KeyValuePair<float, float> topBpm in topBpms)
			{
				// Fine grid of 0.01 BPM within half a BPM either side of the coarse winner, about
				// 101 values around 120; repeated float addition leaves values near, not exactly
				// on, hundredths.
				float minBpm = topBpm.Key - 0.5f;
				float maxBpm = topBpm.Key + 0.5f;
				for (float bpm = minBpm; bpm + bpmSearchStep <= maxBpm + 0.01; bpm += bpmSearchStep)
				{
					testedBpms.Add(bpm);
				}
			}

			HashSet<float> wholeBpmsToTest = new HashSet<float>(bpmSearchResults.Keys.Concat(testedBpms));

			var asynchronousCombStopwatch = Stopwatch.StartNew();
			// The detailed search weighs only that fine grid, not the coarse results.
			float asynchronousCombBpm = new SignalOperations()
				.SearchBpmByEnergyBisearch(combUpsampledSignal, stationaritiesFrequency * combUpsample,
					processingConfiguration.combB0Coef,
					processingConfiguration.combAmCoef, processingConfiguration.combFftSize,
					testedBpms);
			Debug.Log($"Comb asynchronous time: {asynchronousCombStopwatch.ElapsedMilliseconds}");

			Log("Detailed bpm search finished");

			// Create beat match signal generator
			GenerateSignalDelegate symmetricQuadBeatMatchSignalGenerator = (beatProgress) => Mathf.Abs(0.5f - (beatProgress % 1f)) * 2;
			// Keeps only the first half of the triangle shape: a ramp from 1 at the beat down to 0
			// at mid-beat, then zero, so only energy just after a beat scores.
			GenerateSignalDelegate halfBeatMatchSignalGenerator = (beatProgress) => beatProgress % 1f > .5f ? 0f : symmetricQuadBeatMatchSignalGenerator(beatProgress);

			// Find highest energy beat match signal offset
			BeatOffsetDetectionResult beatMatchingResult = BeatAnalysisOperations.DetectBeatOffset(
				denoisedSignal.ToArray(),
				stationaritiesFrequency,
				asynchronousCombBpm,
				halfBeatMatchSignalGenerator);

			// Offsets here are in seconds, listed highest energy first.
			var offsetsAndEnergies = beatMatchingResult.OffsetsAndEnergies.OrderByDescending(x => x.energy);

			float[] beatMatchSignal = beatMatchingResult.BeatMatchSignal;

			Debug.Log($"Top offsets:\n" + String.Join("\n", offsetsAndEnergies.Select(x => $"Offset: {x.offset}  Energy: {x.energy}")));

			Log("Beat offset matching finished");

			// Draw charts
			float drawnPortion = Mathf.Clamp01(Mathf.RoundToInt(clip.frequency * secondsToDraw) / (float)monoSignal.Length);
			float yRange = processingConfiguration.stationaritiesYRange;
			// Every chart takes the same fraction of its own array, so all show the same time
			// span; 2 s of a 441000-sample clip at 44100 Hz is 0.2. The middle chart overlays the
			// raw stationarities in white and the denoised ones in green.
			chartBoard.DrawCharts(new IChart[]
			{
				new AutoAdjustedChart(monoSignal.Take(Mathf.RoundToInt(monoSignal.Length * drawnPortion)), -1.1f, 1.1f),
				new AutoAdjustedChart(new AutoAdjustedChart.DataSet[]
				{
					new AutoAdjustedChart.DataSet(signal.Take(Mathf.RoundToInt(signal.Length * drawnPortion)).ToList(),
						Color.white),
					new AutoAdjustedChart.DataSet(
						denoisedSignal.Take(Mathf.RoundToInt(denoisedSignal.Length * drawnPortion)).ToList(),
						Color.green)
				}, minY: -.1f * yRange, maxY: yRange),
				new AutoAdjustedChart(beatMatchSignal.Take(Mathf.RoundToInt(beatMatchSignal.Length * drawnPortion)), -1f,
					1f),
			});

			void Log(string title)
			{
				// Times are measured from the start of Process, so each entry is cumulative.
				Debug.Log($"Stopwatch: {stopwatch.ElapsedMilliseconds / 1000f:0.000} - {title}");
			}
		}
	}
}
