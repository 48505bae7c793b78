/*
 * Keeps a smoothed estimate of the audio DSP clock by fitting a straight line from realtime since
 * startup to AudioSettings.dspTime over a sliding window of samples, then evaluating that line
 * each frame. Execution order -500 makes its Update run before default-order scripts, so they read
 * a fresh ValueOnFrameStart. The fitted slope and intercept are static and shared by UpdateValue
 * and EvaulateDSPAtTime, and each regression run overwrites them. ValueOnFrameStart only ever
 * moves forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

[DefaultExecutionOrder(-500)]
public class SmoothDSP : MonoBehaviour
{
    [SerializeField, Delayed] private float minimumSampleTimeInterval = 0;
    [SerializeField, Delayed] private int samplesUsedForSmoothing = 35;

    private static SmoothDSP Instance;

    /// <summary>
    /// Oldest sample at the front, newest at the back; trimming removes from the front.
    /// </summary>
    private LinkedList<(double realtime, double dspTime)> samples = new();
    /// <summary>
    /// Inspector mirror of samples.Count, copied after each UpdateValue in Update.
    /// </summary>
    [SerializeField, ReadOnly] private int samplesCount;

    private static double yIntercept;
    private static double slope;

    public static double ValueOnFrameStart { get; private set; }

    private void Awake()
    {
        // A second instance logs an error but still replaces Instance.
        if (Instance != null)
        {
            Debug.LogError("Instance already exists");
        }

        Instance = this;
        UpdateValue();
    }

    private void Update()
    {
        UpdateValue();
        samplesCount = samples.Count;
    }

    private void UpdateValue()
    {
        double dspTime = AudioSettings.dspTime;
        double realtime = Time.realtimeSinceStartupAsDouble;

        // A sample is taken when the list is empty, or when dspTime has moved and either the
        // window is not yet full or the gap since the last sample exceeds
        // minimumSampleTimeInterval.
        bool dspChanged = samples.Count == 0 || samples.Last.Value.dspTime != dspTime && (samples.Count < samplesUsedForSmoothing || dspTime - samples.Last.Value.dspTime > minimumSampleTimeInterval);
        if (dspChanged)
        {
            samples.AddLast((realtime, dspTime));

            // Trimming waits until samplesCount has been set positive by Update, so the sample
            // added during Awake is never trimmed right away.
            while (samplesCount > 0 && samples.Count > samplesUsedForSmoothing)
            {
                samples.RemoveFirst();
            }

            // Until the window is full no fit is made and the raw dspTime is used instead.
            if (samples.Count < samplesUsedForSmoothing)
            {
                ValueOnFrameStart = Math.Max(ValueOnFrameStart, dspTime);
                return;
            }

            LinearRegression(samples, out double _, out yIntercept, out slope);
        }

        // Before the first fit, slope and intercept are still 0, so this evaluates to 0 and Max
        // keeps the previous value.
        double evaluatedDSPTime = realtime * slope + yIntercept;
        ValueOnFrameStart = Math.Max(ValueOnFrameStart, evaluatedDSPTime);
    }

    public static double EvaulateDSPAtTime(double time)
    {
        // Refits over the current samples and overwrites the shared static fit that UpdateValue
        // also uses.
        LinearRegression(Instance.samples, out double rSquared, out yIntercept, out slope);

        double evaluatedDSPTime = time * slope + yIntercept;
        return evaluatedDSPTime;
    }

    public static double CalculateCurrentDSPTime()
    {
        double dspTime = EvaulateDSPAtTime(Time.realtimeSinceStartupAsDouble);

        return dspTime;
    }

    /// <summary>
    /// Ordinary least squares of dspTime on realtime. Samples (0,10), (1,11), (2,12) give ssX = 5 -
    /// 9/3 = 2, sCo = 35 - 99/3 = 2, slope 1, intercept 11 - 1 = 10.
    /// </summary>
    public static void LinearRegression(LinkedList<(double realtime, double dspTime)> samples, out double rSquared, out double yIntercept, out double slope)
    {
        double sumOfX = 0;
        double sumOfY = 0;
        double sumOfXSq = 0;
        double sumOfYSq = 0;
        double sumCodeviates = 0;

        foreach ((double realtime, double dspTime) in samples)
        {
            double x = realtime;
            double y = dspTime;

            sumCodeviates += x * y;
            sumOfX += x;
            sumOfY += y;
            sumOfXSq += x * x;
            sumOfYSq += y * y;
        }

        int count = samples.Count;
        double ssX = sumOfXSq - (sumOfX * sumOfX) / count;
        double sumOfYSqTemp = (sumOfY * sumOfY) / count;
        double ssY = sumOfYSq - sumOfYSqTemp;
        double RNumerator = (count * sumCodeviates) - (sumOfX * sumOfY);

        // Pearson r numerator and denominator, both scaled by count; rSquared is r squared.
        double RDenom = (count * sumOfXSq - (sumOfX * sumOfX)) * (count * sumOfYSq - (sumOfY * sumOfY));
        double sCo = sumCodeviates - ((sumOfX * sumOfY) / count);

        double meanX = sumOfX / count;
        double meanY = sumOfY / count;
        double dblR = RNumerator / Math.Sqrt(RDenom);
        rSquared = dblR * dblR;
        yIntercept = meanY - ((sCo / ssX) * meanX);
        // With one sample, or all realtimes equal, ssX is 0, so slope has no finite value.
        slope = sCo / ssX;
    }
}
