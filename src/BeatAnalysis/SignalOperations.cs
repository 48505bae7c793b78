/*
 * Float-series helpers for beat analysis: a moving median, subtraction of it, and two ways of
 * scoring tempo candidates with a comb filter. SearchBpm combs the signal once per candidate. At
 * each time step it credits the candidate whose combed value is largest, summing those values.
 * SearchBpmByEnergyBisearch instead scores a candidate by total FFT power of its combed signal and
 * narrows a sorted candidate list by comparing endpoint energies. Both convert tempo to delay
 * through GetBpmSamplesDelay. Parallel loops write only to their own array slot or through a
 * ConcurrentDictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using MathNet.Numerics.Statistics;
using NWaves.Filters.Base;
using NWaves.Signals;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace BeatAnalysis {
	
	public class SignalOperations {
		
		/// <summary>
		/// The window is clipped to the array: for length 100 with 40 back and 40 forward, i=10
		/// uses indices 0 to 50, 51 samples. Each index computes its own median, so cost grows with
		/// signal length times window size.
		/// </summary>
		public float[] CalculateMovingMedian(float[] signal, int consideredBackSamples, int consideredForwardSamples) {
			float[] signalMovingMedian = new float[signal.Length];
			Parallel.For(0, signal.Length, i => {
				int minSampleToConsider = -consideredBackSamples;
				int maxSampleToConsider = consideredForwardSamples;
				int thresholdCalculateMin = Mathf.Max(0, i + minSampleToConsider);
				int thresholdCalculateMax = Mathf.Min(signal.Length - 1, i + maxSampleToConsider);
				float median = new ArraySegment<float>(signal, thresholdCalculateMin, thresholdCalculateMax - thresholdCalculateMin + 1).Median();
				signalMovingMedian[i] = median;
			});
			return signalMovingMedian;
		}
		
		/// <summary>
		/// Keeps only the excess above the median, with negatives set to 0; median must be at least
		/// as long as signal.
		/// </summary>
		public float[] MedianCorrection(float[] signal, float[] median) {
			float[] signalMedianCorrected = new float[signal.Length];
			Parallel.For(0, signal.Length, i => {
				signalMedianCorrected[i] = Mathf.Max(0, signal[i] - median[i]); 
			});
			return signalMedianCorrected;
		}
		
		public List<float> ApplyMedianBasedThreshold(List<float> signal, List<float> movingMedian, float discardThreshold) {
			List<float> correctedSignal = new List<float>();
			for (int sampleIndex = 0; sampleIndex < signal.Count; sampleIndex++) {
				// Samples below median*discardThreshold become 0, others have the median
				// subtracted. With threshold 1.5 and median 2, a value of 2.5 gives 0 and 3 gives
				// 1. A threshold below 1 lets negative results through.
				bool removeSample = (signal[sampleIndex] < movingMedian[sampleIndex] * discardThreshold);
				correctedSignal.Add((removeSample) ? 0 : signal[sampleIndex] - movingMedian[sampleIndex]);
			}
			return correctedSignal;
		}
		
		public Dictionary<float, float> SearchBpm(float[] signal, int frequency, float combB0Coef, float combAmCoef, float minBpm, float maxBpm, float bpmInterval) {
			HashSet<float> bpms = new HashSet<float>();
			// With 80, 200 and step 1 the loop yields 80 through 199; 200 fails 201 <= 200.01.
			for (float bpm = minBpm; bpm + bpmInterval <= maxBpm + 0.01; bpm += bpmInterval) {
				bpms.Add(bpm);
			}
			return SearchBpm(signal, frequency, combB0Coef, combAmCoef, bpms);
		}

		private (int CombFilterDelaySamplesCount, double CalculatedEnergy) CalculateEnergyForBpm(float[] signal, int frequency, float combB0Coef, float combAmCoef, int combFftSize, float bpm) {
			int combFilterDelaySamplesCount = GetBpmSamplesDelay(bpm, frequency);
			
			DiscreteSignal deepCopy = new DiscreteSignal(frequency, signal, true);
			var combFilter = new OptimizedCombFeedbackFilter(combFilterDelaySamplesCount, combB0Coef, combAmCoef);
			float[] afterCombing = combFilter.ApplyTo(deepCopy).Samples;
            
                
			int fftSize = combFftSize;
			// Trailing samples that do not fill a window are ignored: 1,003 samples with size 8
			// give 125 windows.
			int windows = afterCombing.Length / fftSize;
            
			int threads = 12;
			// Windows are split into 12 contiguous chunks with rounded boundaries, and the last
			// chunk absorbs the remainder. Each chunk has its own FFT object and buffers, and
			// partial sums are added only after the loop.
			int[] windowStarts = Enumerable.Range(0, threads).Select(x => Mathf.RoundToInt(((float)x / threads) * windows)).ToArray();
			int[] windowLengths = Enumerable.Range(0, threads).Select(x => (x == (threads - 1)) ? windows - windowStarts[x] : windowStarts[x + 1] - windowStarts[x]).ToArray();
            
			double[] sums = new double[threads];
			Parallel.For(0, threads, thread => {
				double partial = 0;
                    
				float[] x = new float[fftSize]; // zeros
				float[] fR = new float[fftSize];
				float[] fI = new float[fftSize];
                
				OptimizedFft fftFast = new OptimizedFft(fftSize);
				float[] realOut = new float[x.Length];
                		
				for (int i = 0; i < windowLengths[thread]; i++) {
					int start = (windowStarts[thread] + i) * fftSize;
					fftFast.Direct(afterCombing, start, fftSize, realOut, fR, fI);
                            
					// batch aliases fR, so the real parts are overwritten in place with per-bin
					// power before summing.
					float[] batch = fR;
                            
					// fft energy
					for (int j = 0; j < fftSize; j++) {
						batch[j] = fR[j] * fR[j] + fI[j] * fI[j];
					}
					for (int j = 0; j < fftSize; j++) {
						partial += batch[j];
					}
				}
                    
				sums[thread] = partial;
			});
            
			double energy = sums.Sum();
            
			return (combFilterDelaySamplesCount, energy);
		}

		public float SearchBpmByEnergyBisearch(float[] signal, int frequency, float combB0Coef, float combAmCoef, int combFftSize, HashSet<float> bpms) {
			float[] bpmsSorted = bpms.OrderBy(x => x).ToArray();
            
			Dictionary<float, double> energyCalculatedForBpm = new Dictionary<float, double>();
			// Energies are memoized per BPM because the same endpoints are compared again across
			// iterations.
			double GetEnergyForBpm(float bpm) {
				if (energyCalculatedForBpm.ContainsKey(bpm)) return energyCalculatedForBpm[bpm];

				double energy = CalculateEnergyForBpm(signal, frequency, combB0Coef, combAmCoef, combFftSize, bpm).CalculatedEnergy;
				energyCalculatedForBpm[bpm] = energy;
				return energy;
			}
            
			int begin = 0;
			// An empty set leaves end at -1, and the first index of bpmsSorted then throws.
			int end = bpmsSorted.Length - 1;
			int mid = (begin + end) / 2;
            
			while (begin != end) {
				double beginEnergy = GetEnergyForBpm(bpmsSorted[begin]);
                
				double endEnergy = GetEnergyForBpm(bpmsSorted[end]);
                
				// The higher-energy end keeps its side: begin moves to mid when end is higher,
				// otherwise end moves to mid. mid rounds up after moving begin so begin can reach
				// end. With indices 0 to 4, a higher end moves begin to 2 and mid to 3.
				if (endEnergy > beginEnergy) {
					begin = mid;
					mid = (begin + end + 1) / 2;
				}
				else {
					end = mid;
					mid = (begin + end) / 2;
				}
			}

			// At exit mid equals begin and end.
			return bpmsSorted[mid];
		}
		
		public void SearchBpmByEnergy(float[] signal, int frequency, float combB0Coef, float combAmCoef, int combFftSize, HashSet<float> bpms) {
			List<(float Bpm, int CombFilterDelaySamplesCount, double CalculatedEnergy)> calculatedEnergyForBpm = new List<(float, int, double)>();
			foreach (var bpm in bpms) {
				var calculated = CalculateEnergyForBpm(signal, frequency, combB0Coef, combAmCoef, combFftSize, bpm);
				int combFilterDelaySamplesCount = calculated.CombFilterDelaySamplesCount;
                    
				double energy = calculated.CalculatedEnergy;
				calculatedEnergyForBpm.Add((bpm, combFilterDelaySamplesCount, energy));
			}
            
			// Every candidate is combed and scored before sorting, highest energy first.
			calculatedEnergyForBpm = calculatedEnergyForBpm.OrderByDescending(x => x.CalculatedEnergy).ToList();
            
			var best40 = calculatedEnergyForBpm.Take(40).ToList();
            
		}
        
		private int GetBpmSamplesDelay(float bpm, int frequency) {
			// 120 BPM at a rate of 6,000 gives 0.5 s, so a delay of 3,000 samples.
			return Mathf.RoundToInt((60f / bpm) * frequency); // tempo -> seconds delay -> samples delay
		}
		
		public Dictionary<float, float> SearchBpm(float[] signal, int frequency, float combB0Coef, float combAmCoef, HashSet<float> bpms) {
			
			void LogTime() {
			}	
            
			Stopwatch stopwatch = Stopwatch.StartNew();
            
            
            (float bpm, float[] combedSignal)[] combedSignalsPerBpm = new (float Bpm, float[] CombedSignal)[bpms.Count];
            
			int index = 0;
			// One combed copy per candidate is held at once, so memory is candidate count times
			// signal length.
			foreach (var bpm in bpms) {
				int combFilterDelaySamplesCount = GetBpmSamplesDelay(bpm, frequency);
				
				DiscreteSignal deepCopy = new DiscreteSignal(frequency, signal, true);
				var combFilter = new OptimizedCombFeedbackFilter(combFilterDelaySamplesCount, combB0Coef, combAmCoef);
				float[] afterCombing = combFilter.ApplyTo(deepCopy).Samples;
				
				combedSignalsPerBpm[index] = (bpm, afterCombing);
				index++;
			}
            
			LogTime();
			
			
			ConcurrentDictionary<float, float> maxPeakPerBpm = new ConcurrentDictionary<float, float>(Environment.ProcessorCount, bpms.Count);
			// Every candidate starts at 0 so all of them appear in the returned dictionary.
			foreach (var bpm in bpms) maxPeakPerBpm[bpm] = 0;

			int slices = 6;
			int GetSliceBegin(int i) => Mathf.RoundToInt(((float)i / slices) * signal.Length);
			int[] sliceStarts = Enumerable.Range(0, slices).Select(GetSliceBegin).ToArray();

			_ = Enumerable.Range(0, slices).ToDictionary(i => i, _=>(0f, 0f));
			// Time is split into 6 slices processed in parallel; the per-candidate arrays are only
			// read here.
			Parallel.For(0, slices, slice => {
				var sliceBegin = sliceStarts[slice];
				var sliceLength = slice == (slices - 1) ? signal.Length - sliceStarts[slice] : sliceStarts[slice + 1] - sliceStarts[slice];
				var sliceEnd = sliceBegin + sliceLength;

				for (int t = sliceBegin; t < sliceEnd; t++) {
					float loudestBpm = 0;
					float loudestBpmValue = 0;
					for (int i = 0; i < combedSignalsPerBpm.Length; i++) {
						float bpmValueAtTime = combedSignalsPerBpm[i].combedSignal[t];
						// Strict comparison means values of 0 or less never win and ties keep the
						// earlier candidate; loudestBpm stays 0 when no candidate is positive.
						if (bpmValueAtTime > loudestBpmValue) {
							loudestBpmValue = bpmValueAtTime;
							loudestBpm = combedSignalsPerBpm[i].bpm;
						}
					}

					if (loudestBpm > 0) {
						// Adds the winning value to that candidate's total, atomically across
						// slices.
						maxPeakPerBpm.AddOrUpdate(loudestBpm, loudestBpmValue, (key, value) => value + loudestBpmValue);
					}
				}
			});
            
			LogTime();

			var sorted = maxPeakPerBpm.OrderByDescending(x => x.Value).Select(x => (bpm: x.Key, combFilterSamplesDelayCount: GetBpmSamplesDelay(x.Key, frequency), peak: x.Value)).ToList();
            
			LogTime();
            
			return new Dictionary<float, float>(maxPeakPerBpm);
		}
	}
}
