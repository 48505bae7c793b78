/*
 * Judges whether an input at the current frame-start time hits the queue's next timed event.
 * GetTriggerResult compares that time with the head event's Begin and End, or with its target
 * widened by a custom TimeWindow. It reports latency against whichever is closer in time: the head
 * event or the last removed event. TriggerCurrentEvent also drops a hit event from the local
 * incoming list, which is fed by the queue's add callback and pruned once an event's range has
 * ended.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimedEventsTriggering : MonoBehaviour
{
    [SerializeField]
    private TimedEventsQueue timedEventsQueue;

    private List<TimedEvent> incomingEvents = new List<TimedEvent>();

    private TimeContext TimeContext => timedEventsQueue.TimeContext;

    private void Start()
    {
        timedEventsQueue.OnEventAdded += OnTimedEventAdded;
    }

    private void Update()
    {
        // Iterates a copy because entries are removed inside the loop.
        foreach (TimedEvent timedEvent in new List<TimedEvent>(incomingEvents))
        {
            if (TimeContext.TimeAtFrameStart > timedEvent.TimeRange.End)
            {
                incomingEvents.Remove(timedEvent);
            }
        }
    }

    public TimedEventTriggerResult TriggerCurrentEvent(TimeWindow customTimeWindow = null)
    {
        TimedEventTriggerResult triggerResult = GetTriggerResult(customTimeWindow);

        if (triggerResult.Success)
        {
            incomingEvents.Remove(triggerResult.HitTimedEvent);
        }

        return triggerResult;
    }

    public TimedEventTriggerResult GetTriggerResult(TimeWindow customTimeWindow = null)
    {
        TimedEvent timedEvent = timedEventsQueue.NextEvent;
        TimedEvent lateEvent = timedEvent;
        if (timedEvent == null)
        {
            // With no pending event the result is a failed TooEarly with negative-infinity latency
            // and no referenced events.
            return new TimedEventTriggerResult(false, float.NegativeInfinity, TimedEvent.Timing.TooEarly, null, null);
        }

        // Positive latency means the input came after the target; e.g. frame start 10.05 with
        // target 10.00 gives 0.05.
        float latency = (float)(TimeContext.TimeAtFrameStart - timedEvent.TimeRange.TargetTime);

        TimedEvent removedEvent = timedEventsQueue.LastRemovedEvent;
        if (removedEvent != null)
        {
            float currentLatency = (float)(TimeContext.TimeAtFrameStart - removedEvent.TimeRange.TargetTime);
            // If the input is nearer the event just removed, e.g. -0.3 to the head but 0.1 to the
            // removed one, latency 0.1 and the removed event are reported; the timing checks below
            // still use the head event.
            if (Mathf.Abs(currentLatency) < Mathf.Abs(latency))
            {
                latency = currentLatency;
                lateEvent = removedEvent;
            }
        }

        // A custom window replaces Begin and End with TargetTime minus AllowedTimeBefore and
        // TargetTime plus AllowedTimeAfter.
        if (TimeContext.TimeAtFrameStart < (customTimeWindow != null ? timedEvent.TimeRange.TargetTime - customTimeWindow.AllowedTimeBefore : timedEvent.TimeRange.Begin))
        {
            return new TimedEventTriggerResult(false, latency, TimedEvent.Timing.TooEarly, null, lateEvent);
        }

        if (TimeContext.TimeAtFrameStart > (customTimeWindow != null ? timedEvent.TimeRange.TargetTime + customTimeWindow.AllowedTimeAfter : timedEvent.TimeRange.End))
        {
            return new TimedEventTriggerResult(false, latency, TimedEvent.Timing.TooLate, null, lateEvent);
        }

        // Both boundaries are inclusive, so an input exactly at the start or end of the window
        // succeeds.
        return new TimedEventTriggerResult(true, latency, TimedEvent.Timing.InTime, timedEvent, lateEvent);
    }

    /// <summary>
    /// Runs the same check as TriggerCurrentEvent but leaves incomingEvents untouched.
    /// </summary>
    public bool CanTrigger(out TimedEventTriggerResult triggerResult, TimeWindow customTimeWindow = null)
    {
        triggerResult = GetTriggerResult(customTimeWindow);
        return triggerResult.Success;
    }

    public void CancelTrigger()
    {

    }

    public void Restart()
    {

    }

    private void OnTimedEventAdded(TimedEvent timedEvent)
    {
        incomingEvents.Add(timedEvent);
    }
}

/// <summary>
/// Outcome of a trigger check; HitTimedEvent is set only on success, while
/// LatencyReferredTimedEvent is the event Latency was measured against, null when no event is
/// pending.
/// </summary>
public class TimedEventTriggerResult
{
    public bool Success { get; }

    public float Latency { get; }

    public TimedEvent.Timing Timing { get; }

    public TimedEvent HitTimedEvent { get; }

    public TimedEvent LatencyReferredTimedEvent { get; }

    public TimedEventTriggerResult(bool success, float latency, TimedEvent.Timing timing, TimedEvent hitTimedEvent, TimedEvent latencyReferredTimedEvent)
    {
        Success = success;
        Latency = latency;
        Timing = timing;
        HitTimedEvent = hitTimedEvent;
        LatencyReferredTimedEvent = latencyReferredTimedEvent;
    }
}

/// <summary>
/// Seconds allowed before and after an event's target time, used in place of the event's own time
/// range.
/// </summary>
public class TimeWindow
{
    public float AllowedTimeBefore { get; }

    public float AllowedTimeAfter { get; }

    public TimeWindow(float allowedTimeBefore, float allowedTimeAfter)
    {
        AllowedTimeBefore = allowedTimeBefore;
        AllowedTimeAfter = allowedTimeAfter;
    }
}
