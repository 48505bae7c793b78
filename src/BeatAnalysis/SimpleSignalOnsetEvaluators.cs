/*
 * Derives two onset series from mono samples cut into consecutive windows of fftWindowSize. The
 * first is the mean squared amplitude per window, passed through GetDerivatives. The second comes
 * from the real parts of the first half of each window's FFT output: their mean square per window
 * is passed through GetDerivatives as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NWaves.Transforms;
using UnityEngine;
using Random = UnityEngine.Random;

namespace BeatAnalysis {
	public partial class SimpleSignalOnsetEvaluators {		
		public (List<float> spectralDifferentials, List<float> spectralDifferentialsHalfWindow) CalculateEnergies(float[] monoData, int fftWindowSize) {
			List<float> fftValues = new List<float>();
			List<float> fftValuesMedian = new List<float>();
            
			int windowSizeHalf = fftWindowSize / 2;
            
			Fft fft = new Fft(fftWindowSize);
			for (int i = 0; i < monoData.Length; i += fftWindowSize) {
				float[] window = new float[fftWindowSize];
				float[] im = new float[fftWindowSize];
				// A short final window is zero-padded: 1,000 samples with size 256 leave 232 real
				// values and 24 zeros.
				Array.Copy(monoData, i, window, 0, Mathf.Min(window.Length, monoData.Length - i));

				// NWaves transforms in place, so window then holds real parts and im holds
				// imaginary parts.
				fft.Direct(window, im);
                
				fftValues.AddRange(window.Take(windowSizeHalf).ToArray());
				fftValuesMedian.AddRange(im.Take(windowSizeHalf).ToArray());
			}
			
            
			List<float> monoDataEnergyValuesSums = new List<float>();
			for (int i = 0; i < monoData.Length; i += fftWindowSize) {
				float sum = 0;
				for (int j = i; j < i + fftWindowSize; j++) {
					if (j >= monoData.Length) break;
					sum += monoData[j] * monoData[j];
				}
				// The divisor is always the full window size, so a short final window yields a
				// lower mean.
				sum /= fftWindowSize;
				monoDataEnergyValuesSums.Add(sum);
			}

			var spectralDifferentials = GetDerivatives(monoDataEnergyValuesSums);

			List<float> fftEnergyValuesSums = new List<float>();
			// fftValues holds whole half-windows, so the inner loop stays in range; only real
			// parts are squared.
			for (int i = 0; i < fftValues.Count; i += windowSizeHalf) {
				float sum = 0;
				for (int j = i; j < i + windowSizeHalf; j++) {
					sum += fftValues[j] * fftValues[j];
				}
				sum /= windowSizeHalf;
				fftEnergyValuesSums.Add(sum);
			}

			var spectralDifferentialsHalfWindow = GetDerivatives(fftEnergyValuesSums);
            
			return (spectralDifferentials, spectralDifferentialsHalfWindow);
		}
	}
}
