/*
 * Finds where beats fall within one beat period of a sampled signal, and can also reduce
 * interleaved audio to its first channel or raise its rate by repeating samples. DetectBeatOffset
 * builds a periodic template at the given BPM from the caller's shape function. It then slides
 * that template across one beat in 5 ms steps and keeps the shift with the most product energy.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Utility;
using Debug = UnityEngine.Debug;

namespace BeatAnalysis
{
	public class BeatAnalysisOperations
	{
		public class BeatOffsetDetectionResult
		{
			public (float offset, double energy)[] OffsetsAndEnergies { get; }
			public float[] BeatMatchSignal { get; }

			public float TopOffset { get; }

			public BeatOffsetDetectionResult(float topOffset, (float offset, double energy)[] offsetsAndEnergies, float[] beatMatchSignal)
			{
				TopOffset = topOffset;
				OffsetsAndEnergies = offsetsAndEnergies;
				BeatMatchSignal = beatMatchSignal;
			}
		}
		
		public delegate float GenerateSignalDelegate(float beatProgress);

		public static BeatOffsetDetectionResult DetectBeatOffset(float[] signal, float frequency, float bpm, GenerateSignalDelegate generateSignal)
		{
			float[] beatMatchSignal = new float[signal.Length];
			float beatDuration = 60f / bpm;
			for (int i = 0; i < beatMatchSignal.Length; i++)
			{
				// Sample time in seconds divided by the beat length gives beat progress: at 120
				// BPM and 100 Hz, sample 75 gets progress 1.5.
				float time = i / frequency;
				time /= beatDuration;
				beatMatchSignal[i] = generateSignal(time);
			}
			
			float offsetTestInterval = 0.005f;
			// One beat is tested in 5 ms steps, so 120 BPM gives 0.5 s / 0.005 = 100 candidate
			// offsets, all in seconds.
			int offsetIntervalsCount = Mathf.RoundToInt(beatDuration / offsetTestInterval);
			(float offset, double energy)[] offsetsAndEnergies = new (float offset, double energy)[offsetIntervalsCount];
			Parallel.For(0, offsetIntervalsCount, offsetIntervalIndex =>
			{
				float offset = offsetIntervalIndex * offsetTestInterval;

				// Apply beat match signal to signal with specified offset
				double energy = 0;
				for (int i = 0; i < beatMatchSignal.Length; i++)
				{
					// The template is read shifted back by the offset in samples, and positions
					// whose shifted index is not positive add nothing.
					int index = i - Mathf.RoundToInt(offset * frequency);
					if (index > 0)
					{
						energy += Mathf.Pow(signal[i] * beatMatchSignal[index], 2);
					}
				}
				offsetsAndEnergies[offsetIntervalIndex] = (offset, energy);
			});
			
			float topOffset = Utility.CollectionsUtility.MaxBy(offsetsAndEnergies, x => x.energy).offset;
			return new BeatOffsetDetectionResult(topOffset, offsetsAndEnergies, beatMatchSignal);
		}

		public static float[] ConvertIntoMonoUseLeftChannel(ArraySegment<float> data, int channels)
		{
			// Integer division drops a trailing partial frame, and reading every channels-th value
			// keeps the first channel, so 8 stereo values give 4.
			int monoSampleCount = data.Count / channels;
			float[] result = new float[monoSampleCount];
			for (int i = 0; i < monoSampleCount; i++)
			{
				result[i] = data[i * channels];
			}

			return result;
		}

		public static float[] UpsampleByDuplication(float[] data, int upsampleFactor)
		{
			float[] result = new float[data.Length * upsampleFactor];
			for (int i = 0; i < data.Length; i++)
			{
				for (int j = 0; j < upsampleFactor; j++)
				{
					// Each input value fills a block of upsampleFactor slots, so [a, b] with
					// factor 3 becomes [a, a, a, b, b, b].
					result[i * upsampleFactor + j] = data[i];
				}
			}

			return result;
		}
	}
}
