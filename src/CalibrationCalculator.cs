/*
 * Estimates how far a player's inputs land from the beats they were aiming at, from two lists of
 * timestamps that callers fill through the register methods. Each input is paired with its nearest
 * beat, and each beat is used at most once. The first three pairings are then dropped, outliers
 * are trimmed, and the mean of what remains becomes the offset. Both lists only grow, because
 * nothing here clears them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;
using Utility;

public class CalibrationCalculator
{
    #region Embedded Classes

    /// <summary>
    /// Success is false exactly when no offset survived trimming, and Offset is then 0.
    /// IndividualOffsets holds the trimmed list, not the raw pairings.
    /// </summary>
    public class CalculationResult
    {
        public bool Success { get; }
        public float Offset { get; }
        public IReadOnlyList<float> IndividualOffsets { get; }

        public CalculationResult(bool success, float offset, IReadOnlyList<float> individualOffsets)
        {
            Success = success;
            Offset = offset;
            IndividualOffsets = individualOffsets;
        }
    }

    #endregion

    #region Public Properties

    public IReadOnlyList<double> InputTimes => inputTimes;
    public IReadOnlyList<double> BeatTimes => beatTimes;

    #endregion

    #region Private Variables

    private List<double> beatTimes = new List<double>();
    private List<double> inputTimes = new List<double>();

    #endregion

    #region Public Functions

    public void RegisterInputTime(double time)
    {
        inputTimes.Add(time);
    }

    public void RegisterBeatTime(double time)
    {
        beatTimes.Add(time);
    }

    public CalculationResult CalculateRequiredOffset()
    {
        var individualOffsets = CalculateIndividualOffsets();
        // The first three pairings, in input order, are dropped whatever their values. With four
        // inputs, only the fourth can count.
        IEnumerable<float> reducedOffsets = individualOffsets.Skip(3);
        var discardedOffsets = DiscardAbnormalOffsets(reducedOffsets.ToList());

        if (discardedOffsets.Count == 0)
        {
            return new CalculationResult(false, 0f, discardedOffsets);
        }

        return new CalculationResult(true, discardedOffsets.Average(), discardedOffsets);
    }

    /// <summary>
    /// Offsets are input minus beat, so positive means late. Inputs 1.02 and 2.05 against beats 1.0
    /// and 2.0 give 0.02 and 0.05.
    /// </summary>
    public List<float> CalculateIndividualOffsets()
    {
        HashSet<double> usedBeatTimes = new HashSet<double>();
        List<float> individualOffsets = new List<float>();

        foreach (var inputTime in inputTimes)
        {
            // This needs at least one beat whenever an input exists, since First throws on an
            // empty sequence. Ties in distance go to the earlier beat, because OrderBy is stable.
            var closestBeatTime = beatTimes.Select(beatTime => new { beatTime, offset = (float)(inputTime - beatTime) }).OrderBy(x => Mathf.Abs(x.offset)).First();

            // A second input whose nearest beat is already taken is skipped, not re-paired. Only
            // the earliest input in list order keeps that beat.
            if (usedBeatTimes.Contains(closestBeatTime.beatTime)) continue;

            usedBeatTimes.Add(closestBeatTime.beatTime);

            individualOffsets.Add(closestBeatTime.offset);
        }

        return individualOffsets;
    }
    
    #endregion

    #region Private Functions

    /// <summary>
    /// Trimming repeats because removing an outlier shrinks the spread, which can expose new
    /// outliers on the next pass. Values exactly three deviations away are kept.
    /// </summary>
    private List<float> DiscardAbnormalOffsets(List<float> individualOffsets)
    {
        List<float> remainingOffsets = new List<float>(individualOffsets);

        // The loop stops at one value. When all values are equal the deviation is zero and nothing
        // exceeds it, so the loop breaks.
        while (remainingOffsets.Count > 1)
        {
            float average = remainingOffsets.Average();
            float standardDeviation = remainingOffsets.StandardDeviation();

            List<float> offsetsToRemove = new List<float>();

            foreach (float individualOffset in remainingOffsets)
            {
                if (Mathf.Abs(individualOffset - average) > 3 * standardDeviation)
                {
                    offsetsToRemove.Add(individualOffset);
                }
            }

            if (offsetsToRemove.Count == 0)
            {
                break;
            }

            // Every copy of a removed value goes; equal offsets that stay are all kept.
            remainingOffsets.RemoveAll(offsetsToRemove.Contains);
        }

        return remainingOffsets;
    }

    #endregion
}
