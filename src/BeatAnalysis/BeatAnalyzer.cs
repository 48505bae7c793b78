/*
 * Estimates a clip's tempo and where beats fall within each beat period. Samples come from
 * clipData or the clip, are optionally trimmed by seconds, and reduced to the first channel.
 * ComplexDimensionCalculator then yields one series per configured frequency range. One range
 * drives a two-stage tempo search: a coarse 1 BPM grid from 80 to 199 on a 6x duplicated series,
 * then a 0.01 BPM grid within ±0.5 of the coarse winner on a 40x duplicated series. Another range
 * is median-corrected and matched against a beat signal to get the phase. That phase is returned
 * as a fraction of the beat with the elapsed time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Utility;
using Debug = UnityEngine.Debug;

namespace BeatAnalysis {
	public class BeatAnalyzer {
		private const float MinBpm = 80;
		private const float MaxBpm = 200;
        
		private const float CombB0Coef = 1f;
		private const float CombAmCoef = -0.79f;

		private const int CombFftSize = 8;
        
		public static AnalysisConfig CreateDefaultConfig() {
			// Maps beat progress p to |0.5 - p%1|*2, which is 1 at a beat, 0 at half a beat and
			// rises back toward 1; for example p=0.25 gives 0.5.
			BeatAnalysisOperations.GenerateSignalDelegate symmetricQuadBeatMatchSignalGenerator = (float beatProgress) => Mathf.Abs(0.5f - (beatProgress % 1f)) * 2;
			// Index 0 covers 0 to 1000 and index 1 covers 1000 to 2000. The bare FrequencyRange
			// entry relies on an implicit conversion to CalculationFrequencyRange.
			List<ComplexDimensionCalculator.CalculationFrequencyRange> considerBlueSpectrumRanges = new List<ComplexDimensionCalculator.CalculationFrequencyRange>() {
				new FrequencyRange(0, 1000),
				new ComplexDimensionCalculator.CalculationFrequencyRange(new FrequencyRange(1000, 2000)) { SumWithPreviousRange = true },
			};
			return new AnalysisConfig(considerBlueSpectrumRanges) {
				GenerateBeatMatchSignal = (float beatProgress) => (beatProgress % 1 > 0.5f) ? 0 : symmetricQuadBeatMatchSignalGenerator(beatProgress),
				NormalizedBeatOffsetCorrection = 0.04f,
				FrequencyRangeUsedForBeatOffset = 1,
			};
		}
		
		[System.Serializable]
		public class AnalysisConfig {
			/// <summary>
			/// The list reference is stored as passed and read by Analyze on every call.
			/// </summary>
			public List<ComplexDimensionCalculator.CalculationFrequencyRange> FrequencyRanges { get; }
			/// <summary>
			/// Null range indices and a null correction become 0 in Analyze;
			/// GenerateBeatMatchSignal is passed on as is, even when null.
			/// </summary>
			public int? FrequencyRangeUsedForBpm { get; set; }
			public int? FrequencyRangeUsedForBeatOffset { get; set; }
			public BeatAnalysisOperations.GenerateSignalDelegate GenerateBeatMatchSignal { get; set; }
			public float? NormalizedBeatOffsetCorrection { get; set; }

			public AnalysisConfig(List<ComplexDimensionCalculator.CalculationFrequencyRange> frequencyRanges) {
				this.FrequencyRanges = frequencyRanges;
			}
		}
		
		public class AnalysisResult {
			public float DetectedBPM { get; }
			/// <summary>
			/// Fraction of a beat period in [0, 1), produced by Mathf.Repeat in Analyze.
			/// </summary>
			public float DetectedNormalizedOffset { get; }
			/// <summary>
			/// Seconds measured from the start of Analyze, including reading clip data.
			/// </summary>
			public float AnalysisDuration { get; }
			public AnalysisResult(float detectedBPM, float detectedNormalizedOffset, float analysisDuration) {
				this.DetectedBPM = detectedBPM;
				this.DetectedNormalizedOffset = detectedNormalizedOffset;
				this.AnalysisDuration = analysisDuration;
			}
		}
		
		/// <summary>
		/// Negative trim values, the default, disable trimming.
		/// </summary>
		public AnalysisResult Analyze(AudioClip testClip, float[] clipData, float trimStart = -1, float trimEnd = -1) {
			return Analyze(testClip, clipData, trimStart, trimEnd, CreateDefaultConfig());
		}
        
		/// <summary>
		/// testClip is read for channels, samples, length and frequency even when clipData is
		/// given, so clipData must be interleaved in the clip's channel layout.
		/// </summary>
		public AnalysisResult Analyze(AudioClip testClip, float[] clipData, float trimStart, float trimEnd, AnalysisConfig config) {

			void LogTime() {
			}

			var stopwatch = Stopwatch.StartNew();
			
			int frequencyRangeUsedForBpm = config?.FrequencyRangeUsedForBpm ?? 0;
			int frequencyRangeUsedForBeatOffset = config?.FrequencyRangeUsedForBeatOffset ?? 0;
			List<ComplexDimensionCalculator.CalculationFrequencyRange> frequencyRanges = config?.FrequencyRanges;
			BeatAnalysisOperations.GenerateSignalDelegate GenerateBeatMatchSignal = config?.GenerateBeatMatchSignal;
			float normalizedBeatOffsetCorrection = config?.NormalizedBeatOffsetCorrection ?? 0;
            
			float[] allData;
			if (clipData != null) {
				allData = clipData;
			} else {
				// GetData fills samples*channels interleaved values.
				allData = new float[testClip.samples * testClip.channels];
				testClip.GetData(allData, 0);
			}

			ArraySegment<float> monoDataWithChannels;
            
			// Trimming happens only when both bounds are non-negative. Seconds become sample
			// frames through the clip's length; for example, 10 s of a 100 s clip with 4,410,000
			// frames is frame 441,000. This is multiplied by channels because the data is
			// interleaved.
			if (trimStart >= 0 && trimEnd >= 0) {
				int sampleStart = Mathf.RoundToInt((trimStart / testClip.length) * testClip.samples);
				int sampleEnd = Mathf.RoundToInt((trimEnd / testClip.length) * testClip.samples);
				monoDataWithChannels = new ArraySegment<float>(allData, sampleStart * testClip.channels, (sampleEnd - sampleStart) * testClip.channels);
			} else {
				// The implicit array conversion gives a segment over the whole buffer.
				monoDataWithChannels = allData;
			}

			// extract mono data, but use only first channel (supposedly left channel)
			float[] monoData = BeatAnalysisOperations.ConvertIntoMonoUseLeftChannel(monoDataWithChannels, testClip.channels);

			LogTime();

			var complexity = new ComplexDimensionCalculator();
            
			var calculatedStationarities = complexity.Calculate(monoData, testClip.frequency, frequencyRanges, () => { });
			LogTime();

			var stationaritiesFiltered = calculatedStationarities.CalculatedStationaritiesPerFreqRange;
                
			// Item2 of each per-range entry is the series analysed; the config's indices pick
			// which range feeds tempo and which feeds offset.
			var stationarityBpm = stationaritiesFiltered[frequencyRangeUsedForBpm].Item2;
			var stationarityOffset = stationaritiesFiltered[frequencyRangeUsedForBeatOffset].Item2;
            
			// Rate of the tempo series derived from its length ratio: 10,000 values from 441,000
			// mono samples at 44,100 Hz gives 1,000 per second. This rate is also used for the
			// offset series below.
			var stationarityBpmSamplesPerSec = Mathf.RoundToInt((stationarityBpm.Length / (float)monoData.Length) * testClip.frequency);
            
			int upsampleToStationarityFrequencySmall = 6;
			// Duplication multiplies the rate, so comb delays get finer steps. At 120 BPM a rate
			// of 6,000 gives a delay of 3,000, and so does 120.01 BPM. At 40,000 the delays are
			// 20,000 and 19,998, which is why the fine search uses the 40x series.
			var stationarityUpsamledSmall = BeatAnalysisOperations.UpsampleByDuplication(stationarityBpm, upsampleToStationarityFrequencySmall);
			int upsampleToStationarityFrequencyBig = 40;
			var stationarityUpsampledBig = BeatAnalysisOperations.UpsampleByDuplication(stationarityBpm, upsampleToStationarityFrequencyBig);
			
			LogTime();
			// Scores each whole BPM from 80 to 199; the key with the highest accumulated peak
			// value becomes lastBestBpm.
			var best = new SignalOperations().SearchBpm(stationarityUpsamledSmall, stationarityBpmSamplesPerSec * upsampleToStationarityFrequencySmall, 1f, CombAmCoef, MinBpm, MaxBpm, 1);
			var lastBestBpm = best.MaxBy(x => x.Value).Key;
            
			int SecondsToSamplesCount(float seconds, int frequency) {
				return Mathf.RoundToInt(seconds * frequency);
			}
			int MilisecondsToSamplesCount(float miliseconds, int frequency) {
				return SecondsToSamplesCount(miliseconds / 1000, frequency);
			}
			
			
			LogTime();
			
			// select big (0.01) bpms
			var bpmsAround = new HashSet<float>();
			float bpmBigStep = 0.01f;
			float bpmBigMin = lastBestBpm - 0.5f;
			float bpmBigMax = lastBestBpm + 0.5f;
			// Float accumulation means the grid values are near, not exact, multiples of 0.01
			// around lastBestBpm.
			for (float bpm = bpmBigMin; bpm + bpmBigStep <= bpmBigMax + 0.01; bpm += bpmBigStep) bpmsAround.Add(bpm);
            
			var bpmsSearch = new HashSet<float>(best.Keys.Concat(bpmsAround));
			// Only the fine grid around the coarse winner is searched here.
			float bestBpm = new SignalOperations().SearchBpmByEnergyBisearch(stationarityUpsampledBig, stationarityBpmSamplesPerSec * upsampleToStationarityFrequencyBig, 1f, CombAmCoef, CombFftSize, bpmsAround);
            
			LogTime();
            
			// A median over ±40 ms of the offset band.
			float[] movingMedian = new SignalOperations().CalculateMovingMedian(stationarityOffset, MilisecondsToSamplesCount(40, stationarityBpmSamplesPerSec), MilisecondsToSamplesCount(40, stationarityBpmSamplesPerSec));
            
            
			float[] medianCorrected = new SignalOperations().MedianCorrection(stationarityOffset, movingMedian);

			LogTime();
           
			// Beat period in seconds; 120 BPM gives 0.5.
			float seconds = 60 / bestBpm;
            
			// TopOffset is divided by the beat period and reduced mod 1; 0.62 at 120 BPM gives
			// 1.24 % 1 = 0.24.
			float normalizedOffset = BeatAnalysisOperations.DetectBeatOffset(medianCorrected, stationarityBpmSamplesPerSec, bestBpm, GenerateBeatMatchSignal).TopOffset / seconds % 1f;
			// Repeat wraps into [0, 1), so 0.98 + 0.04 becomes 0.02 and negative remainders also
			// wrap.
			normalizedOffset = Mathf.Repeat(normalizedOffset + normalizedBeatOffsetCorrection, 1f);
            
			LogTime();
			return new AnalysisResult(bestBpm, normalizedOffset, stopwatch.ElapsedMilliseconds / 1000f);
		}
	}
}
