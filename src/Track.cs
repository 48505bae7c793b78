/*
 * Keeps a list of bars timed on the DSP clock. Unless paused, Update removes at most one bar per
 * call, always the first, once the smoothed DSP time passes its end, and raises OnBarFinished for
 * it. This relies on bars being added in order of end time. Pause records the DSP time, and
 * Unpause shifts every bar later by the paused span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class Track
{
    private readonly List<Bar> bars = new List<Bar>();

    public IReadOnlyList<Bar> Bars => bars;

    public event Action<Bar> OnBarFinished;

    private double pauseDspTime;
    private bool paused;

    public void Update()
    {
        if (paused)
        {
            return;
        }

        double dspTime = SmoothDSP.CalculateCurrentDSPTime();
        if (bars.Count > 0 && dspTime > bars[0].EndTime)
        {
            Bar endedBar = bars[0];
            bars.RemoveAt(0);
            OnBarFinished?.Invoke(endedBar);
        }
    }

    public void AddBar(Bar bar)
    {
        bars.Add(bar);
    }

    public void RemoveBar(Bar bar)
    {
        bars.Remove(bar);
    }

    public void Clear()
    {
        // Clearing also resets the pause flag, so a track cleared while paused runs Update again.
        paused = false;
        bars.Clear();
    }

    public void Pause(double currentDspTime)
    {
        if (paused)
        {
            return;
        }

        paused = true;
        pauseDspTime = currentDspTime;
    }

    public void Unpause(double currentDspTime)
    {
        if (!paused)
        {
            return;
        }

        paused = false;
        foreach (Bar bar in bars)
        {
            // Example: a pause at 100.0 and an unpause at 103.5 move every start 3.5 later.
            // Duration is unchanged, so each end moves by the same amount.
            bar.TimeShift((float)(currentDspTime - pauseDspTime));
        }
    }

    public Bar GetCurrentBar()
    {
        // Uses the frame-start value rather than the fresh time that Update computes. A bar counts
        // as current from its start inclusive up to its end exclusive.
        return bars.FirstOrDefault(x => SmoothDSP.ValueOnFrameStart >= x.StartTime &&
                                        SmoothDSP.ValueOnFrameStart < x.EndTime);
    }

    public class Bar
    {
        public double StartTime { get; private set; }
        public double EndTime => StartTime + Duration;
        public float Duration { get; private set; }

        public Bar(double startTime, float duration)
        {
            StartTime = startTime;
            Duration = duration;
        }

        public bool IsPlaying(double dspTime)
        {
            return dspTime >= StartTime && dspTime < EndTime;
        }

        public void TimeShift(float shift)
        {
            StartTime += shift;
        }

        /// <summary>
        /// Throws outside the range from start to end inclusive. Trimming to StartTime leaves a
        /// duration of zero.
        /// </summary>
        public void TrimEndTo(double dspTime)
        {
            if (dspTime < StartTime || dspTime > EndTime)
            {
                throw new InvalidOperationException();
            }

            Duration = (float)(dspTime - StartTime);
        }
    }
}
