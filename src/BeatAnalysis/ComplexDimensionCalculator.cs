/*
 * Turns mono audio into one novelty curve per frequency range. Calculate first runs CalculateStft,
 * which computes a 512-sample Hamming STFT with a 100-sample hop over overlapping slices in
 * parallel and joins the frames in order. Then, for each range in turn, CalculateStationarities
 * measures how far every bin strays from a steady continuation of its past values and sums the
 * bins with optional weights. Ranges are scored in order because a range flagged
 * SumWithPreviousRange adds the curve just before it.
 */
using NWaves.Signals;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace BeatAnalysis
{
    public class ComplexDimensionCalculator
    {
        /// <summary>
        /// frequency is the sample rate in Hz. The callback runs once, after the transform and
        /// before any range is scored.
        /// </summary>
        public CalculationResult Calculate(float[] monoData, int frequency, IEnumerable<CalculationFrequencyRange> frequencyRanges, Action toPerformWhileWorkers)
        {
            void LogTime()
            {
            }

            Stopwatch start = Stopwatch.StartNew();

            int stftWindowSize = 512;
            int stftHopSize = 100;

            // Number of FFT output values kept per frame, sized for the highest range: a 4,000 Hz
            // limit at 44,100 Hz gives floor(46.4) + 1 = 47 bins, 0 to 46.
            int stftReusableFftOutputdSamples = frequencyRanges.Max(r => Mathf.FloorToInt(r.Range.ConsideredFrequenciesMax / frequency * stftWindowSize) + 1);

            List<(float[] magnitudes, float[] phases)> stftAllData = CalculateStft(monoData, stftWindowSize, stftHopSize, stftReusableFftOutputdSamples, toPerformWhileWorkers);

            LogTime();

            List<(CalculationFrequencyRange, float[])> calculationResults = new List<(CalculationFrequencyRange, float[])>();

            foreach (CalculationFrequencyRange frequencyRange in frequencyRanges)
            {
                // Frequency f maps to bin f × 512 / sample rate, so 100–4,000 Hz at 44,100 Hz
                // covers bins 1 to 45, with the max bin exclusive.
                int rangeMinBinInclusive = Mathf.FloorToInt(frequencyRange.Range.ConsideredFrequenciesMin / frequency * stftWindowSize);
                int rangeMaxBinExclusive = Mathf.FloorToInt(frequencyRange.Range.ConsideredFrequenciesMax / frequency * stftWindowSize);

                Func<int, float> getFrequencyContribution = null;
                if (frequencyRange.Range.GetFrequencyContribution != null)
                {
                    // Weights are computed once per bin at bin × sample rate / 512, so the
                    // per-frame sum only does dictionary lookups; the keys include every bin
                    // CalculateStationarities visits.
                    Dictionary<int, float> mapContributionToBin = new();

                    for (int bin = rangeMinBinInclusive; bin < rangeMaxBinExclusive; ++bin)
                    {
                        float binFrequency = (float)bin * frequency / stftWindowSize;
                        mapContributionToBin[bin] = frequencyRange.Range.GetFrequencyContribution.Invoke(binFrequency);
                    }

                    getFrequencyContribution = (int bin) => mapContributionToBin[bin];
                }

                float[] stationarities = CalculateStationarities(stftAllData, stftWindowSize, rangeMinBinInclusive, rangeMaxBinExclusive, getFrequencyContribution);

                // Adds the previous curve in place, so a chain of flagged ranges accumulates; all
                // curves come from the same frames and have equal length. The flag does nothing on
                // the first range.
                if (frequencyRange.SumWithPreviousRange && calculationResults.Count > 0)
                {
                    float[] previousStationarities = calculationResults.Last().Item2;
                    Parallel.For(0, stationarities.Length, (i) => stationarities[i] += previousStationarities[i]);
                }

                calculationResults.Add((frequencyRange, stationarities));

                LogTime();
            }

            return new CalculationResult(calculationResults);
        }

        private struct StftJob
        {
            [Unity.Collections.ReadOnly]
            public int sliceStart;
            public int sliceLength;
            public bool isLastSlice;
            public int fftOutputUsedSamples;
            public int jobIndex;
        }

        /// <summary>
        /// Returns every frame of every slice, concatenated in slice order.
        /// </summary>
        private List<(float[] magnitudes, float[] phases)> CalculateStft(float[] monoData, int stftWindowSize, int stftHopSize, int fftOutputUsedSamples, Action toPerformWhileWorkers)
        {
            void LogTime()
            {
            }

            Stopwatch start = Stopwatch.StartNew();

            int hopSamples = stftWindowSize * stftHopSize;
            // Each slice after the first starts one hop after the previous slice's last whole
            // window, so frames continue on one grid: 512 rounded up to 600, less 100, is 500.
            int sliceOverlap = (stftWindowSize + stftHopSize - 1) / stftHopSize * stftHopSize - stftHopSize;
            // One slice per 512 × 100 = 51,200 samples, between 1 and 12: 100,000 samples gives 1,
            // and 7,938,000 gives 155, clamped to 12.
            int sliceAmount = Mathf.Clamp(monoData.Length / hopSamples, 1, 12);

            // determine slice sizes
            List<int> slicesStart = new();
            List<int> slicesLength = new();

            int sliceIdealSize = Mathf.RoundToInt((float)monoData.Length / sliceAmount);
            // Rounds down to a whole multiple: 7,938,000 / 12 = 661,500 becomes 614,400. Because
            // of this the loop can add more slices than sliceAmount; in this example it makes 13.
            // Audio shorter than one multiple would round to 0, so it is taken as one slice.
            sliceIdealSize = sliceIdealSize >= hopSamples ? sliceIdealSize / hopSamples * hopSamples : monoData.Length;
            int iteratedSlicePosition = sliceIdealSize;
            int lastSliceSize = sliceIdealSize;

            slicesStart.Add(0);
            slicesLength.Add(lastSliceSize);

            // Does not run when the first slice already covers all the audio; otherwise each pass
            // backs up by the overlap and takes at most sliceIdealSize samples, and the last slice
            // takes what remains.
            while (iteratedSlicePosition < monoData.Length)
            {
                // Decrease start by overlap
                iteratedSlicePosition = iteratedSlicePosition - sliceOverlap;

                slicesStart.Add(iteratedSlicePosition);

                // Set the size to the standard lastSliceSize, but clamp it if it goes over the monoData array
                int newEndpoint = iteratedSlicePosition + lastSliceSize;
                newEndpoint = Mathf.Min(newEndpoint, monoData.Length);

                slicesLength.Add(newEndpoint - iteratedSlicePosition);

                iteratedSlicePosition = newEndpoint;
            }

            LogTime();

            (float[] magnitudes, float[] phases)[][] stftResults = new (float[] magnitudes, float[] phases)[slicesStart.Count][];
            StftJob[] jobs = new StftJob[slicesStart.Count];

            for (int sliceIndex = 0; sliceIndex < slicesStart.Count; ++sliceIndex)
            {
                bool isLast = sliceIndex == slicesStart.Count - 1;

                StftJob job = new StftJob()
                {
                    sliceStart = slicesStart[sliceIndex],
                    sliceLength = slicesLength[sliceIndex],
                    isLastSlice = isLast,
                    fftOutputUsedSamples = fftOutputUsedSamples,
                    jobIndex = sliceIndex
                };

                jobs[sliceIndex] = job;
            }

            // starts the task
            Parallel.For(0, slicesStart.Count, jobIndex =>
            {
                int sliceStart = jobs[jobIndex].sliceStart;
                int sliceLength = jobs[jobIndex].sliceLength;

                // A fresh object per iteration, so none is shared between threads; 512 and 100
                // must equal stftWindowSize and stftHopSize, since the overlap and all bin mapping
                // are derived from those.
                NWaves.Transforms.OptimizedStft nwavesStftObject = new(512, 100, NWaves.Windows.WindowType.Hamming);
                // The Min keeps the segment inside monoData.
                var sliceStftResults = nwavesStftObject.Direct(new ArraySegment<float>(monoData, sliceStart, Mathf.Min(sliceLength, monoData.Length - sliceStart)), fftOutputUsedSamples);

                // Stored by slice index, so the merge keeps time order whatever order the slices
                // finish in.
                stftResults[jobIndex] = sliceStftResults;
            });

            LogTime();

            List<(float[] magnitudes, float[] phases)> stftResultFinal = new();
            foreach (var stftSliceResults in stftResults)
            {
                stftResultFinal.AddRange(stftSliceResults);
            }

            LogTime();

            // Parallel.For has returned by now, so this runs only after every slice is
            // transformed.
            if (toPerformWhileWorkers != null)
            {
                toPerformWhileWorkers();
            }

            LogTime();

            return stftResultFinal;
        }

        /// <summary>
        /// Weight defaults to 1 per bin when no function is given.
        /// </summary>
        private float[] CalculateStationarities(List<(float[] magnitudes, float[] phases)> stftResult, int stftWindowSize, int minBinInclusive, int maxBinExclusive, Func<int, float> getBinContribution = null)
        {
            getBinContribution ??= (_) => 1;

            // Clamping keeps bins inside the window; if min and max fall in the same bin there are
            // no bins and every frame scores 0.
            int binsStart = Mathf.Max(0, minBinInclusive);
            int binsEnd = Mathf.Min(stftWindowSize, maxBinExclusive);

            float[][] allBinStationarities = new float[(binsEnd - binsStart)][];

            ParallelOptions options = new ParallelOptions
            {
                MaxDegreeOfParallelism = 6
            };

            // Bins are independent, so each gets its own iteration and history, at most 6 at once;
            // rows are stored at binIndex − binsStart.
            Parallel.For(binsStart, binsEnd, options, binIndex =>
            {
                float prevMagnitude = 0;
                float previousPrevTurningAngle = 0;
                float[] previousTurningAngles = new float[2];

                float[] stationarities = new float[stftResult.Count];
                for (int frameIndex = 0; frameIndex < stftResult.Count; ++frameIndex)
                {

                    Vector2 currentValue = new Vector2(stftResult[frameIndex].magnitudes[binIndex], stftResult[frameIndex].phases[binIndex]);
                    float currMagnitude = currentValue.magnitude;
                    float currTurningAngle = Mathf.Atan2(currentValue.y, currentValue.x);

                    prevMagnitude = frameIndex >= 1 ? prevMagnitude : 0;
                    // The expected angle extends the last two angles linearly: after 0.2 and 0.5
                    // it is 0.8. Frames 0 and 1 use 0.
                    previousPrevTurningAngle = frameIndex >= 2 ? (previousTurningAngles[1] + (previousTurningAngles[1] - previousTurningAngles[0])) : 0;

                    Vector2 v0 = new Vector2(currMagnitude * Mathf.Cos(currTurningAngle), currMagnitude * Mathf.Sin(currTurningAngle));
                    Vector2 v1 = new Vector2(prevMagnitude * Mathf.Cos(previousPrevTurningAngle), prevMagnitude * Mathf.Sin(previousPrevTurningAngle));

                    // Frame 0 measures against the origin, so its score is the current magnitude;
                    // an unchanged magnitude at the expected angle scores 0.
                    float distance = Vector2.Distance(v0, v1);

                    prevMagnitude = currMagnitude;
                    previousTurningAngles[0] = previousTurningAngles[1];
                    previousTurningAngles[1] = currTurningAngle;

                    stationarities[frameIndex] = distance;
                }

                allBinStationarities[binIndex - binsStart] = stationarities;
            });


            float[] treatedData = new float[stftResult.Count];

            // Every row is filled once Parallel.For returns; weights take the absolute bin, hence
            // binIndex + binsStart.
            for (int frameIndex = 0; frameIndex < stftResult.Count; ++frameIndex)
            {
                float lineData = 0;
                for (int binIndex = 0; binIndex < allBinStationarities.Length; ++binIndex)
                {
                    lineData += allBinStationarities[binIndex][frameIndex] * getBinContribution(binIndex + binsStart);
                }

                treatedData[frameIndex] = lineData;
            }

            return treatedData;
        }

        /// <summary>
        /// The implicit conversion lets a FrequencyRange stand wherever one of these is expected,
        /// with SumWithPreviousRange false.
        /// </summary>
        public class CalculationFrequencyRange
        {
            public FrequencyRange Range { get; }
            public bool SumWithPreviousRange { get; set; } = false;

            public CalculationFrequencyRange(FrequencyRange range)
            {
                Range = range;
            }

            public static implicit operator CalculationFrequencyRange(FrequencyRange range)
            {
                return new(range);
            }
        }

        /// <summary>
        /// One entry per range in input order; each array has one value per STFT frame.
        /// </summary>
        public class CalculationResult
        {
            public List<(CalculationFrequencyRange range, float[] stationarities)> CalculatedStationaritiesPerFreqRange { get; }

            public CalculationResult(List<(CalculationFrequencyRange range, float[] stationarities)> calculatedStationaritiesPerFreqRange)
            {
                CalculatedStationaritiesPerFreqRange = calculatedStationaritiesPerFreqRange;
            }
        }
    }
}
