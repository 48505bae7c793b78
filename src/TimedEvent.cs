/*
 * Tracks one timed event against the frame-start time of a TimeContext. Each Update checks begin,
 * target and end in that order and fires each callback only once, setting its flag first. If a
 * single frame passes all three points, all three fire in that same call. TimeRange holds the
 * target time with uneven allowed windows before and after it.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// An event that will trigger within finite time range.
/// </summary>
public class TimedEvent
{
    TimeContext timeContext;

    public bool TargetTimeReached { get; private set; } = false;
    public bool TimeRangeBeginReached { get; private set; } = false;
    public bool TimeRangeEndReached { get; private set; } = false;
    public bool InTimeRange => TimeRangeBeginReached && !TimeRangeEndReached;
    /// <summary>
    /// Settable so RythmContext can move it forward by a pause length.
    /// </summary>
    public double DspTime { get; set; }
    public int Beat { get; private set; }

    public System.Action OnTargetTimeReached { get; set; }
    public System.Action OnTimeRangeBeginReached { get; set; }
    public System.Action OnTimeRangeEndReached { get; set; }
    public TimeRange TimeRange { get; }

    public TimedEvent(TimeRange timedEvent, double currentTime, TimeContext timeContext, int beat, double dspTime)
    {
        this.TimeRange = timedEvent;
        this.timeContext = timeContext;
        this.Beat = beat;
        this.DspTime = dspTime;
    }

    public void Update()
    {
        if (!TimeRangeBeginReached && timeContext.TimeAtFrameStart >= TimeRange.Begin)
        {
            ReachTimeRangeBegin();
        }

        if (!TargetTimeReached && timeContext.TimeAtFrameStart >= TimeRange.TargetTime)
        {
            ReachTargetTime();
        }

        if (!TimeRangeEndReached && timeContext.TimeAtFrameStart >= TimeRange.End)
        {
            ReachTimeRangeEnd();
        }
    }
    private void ReachTimeRangeBegin()
    {
        TimeRangeBeginReached = true;

        OnTimeRangeBeginReached?.Invoke();
    }

    private void ReachTargetTime()
    {
        TargetTimeReached = true;

        OnTargetTimeReached?.Invoke();

    }

    private void ReachTimeRangeEnd()
    {
        TimeRangeEndReached = true;

        OnTimeRangeEndReached?.Invoke();
    }

    public enum Timing
    {
        TooEarly,
        InTime,
        TooLate,
    }
}

public class TimeRange
{
    /// <summary>
    /// Begin and End follow any change to TargetTime.
    /// </summary>
    public double TargetTime { get; set; }
    public float AllowedTimeBefore { get;  }
    public float AllowedTimeAfter { get; }
    /// <summary>
    /// A target of 10 with 0.1 before and 0.075 after gives a window from 9.9 to 10.075.
    /// </summary>
    public double Begin => TargetTime - AllowedTimeBefore;
    public double End => TargetTime + AllowedTimeAfter;

    public TimeRange(double targetTime, float allowedTimeBefore, float allowedTimeAfter)
    {
        TargetTime = targetTime;
        AllowedTimeBefore = allowedTimeBefore;
        AllowedTimeAfter = allowedTimeAfter;
    }

    public bool ContainsTime(double time)
    {
        // Both ends are included.
        return time >= Begin && time <= End;
    }
}
