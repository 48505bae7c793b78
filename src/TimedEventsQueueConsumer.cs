/*
 * Feeds queued timed events to three independent consumers (logic, audio and visual), each firing
 * at its own moment relative to the event's target time. Init copies the events already in the
 * queue into three lists and subscribes to the queue so later additions are appended to all three
 * and a clear empties them. Update pops at most one audio event (fired TimedEventsOffset early)
 * and one logic event (fired at the target time) per frame. LateUpdate drains every visual event
 * whose target time plus VisualOffsetRelativeToTimedEvents has passed. Init must run before any of
 * this, because each list stays empty until then.
 */
using System;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

public class TimedEventsQueueConsumer : MonoBehaviour
{
    private TimedEventsQueue timedEventsQueue;
    private TimeContext timeContext;
    private LatencySettings latencySettings;

    private bool initialized;

    /// <summary>
    /// Each list is a separate cursor over the same events; only its head is ever checked, so
    /// events are handled in insertion order.
    /// </summary>
    private LinkedList<TimedEvent> events = new LinkedList<TimedEvent>();
    private LinkedList<TimedEvent> visualEvents = new LinkedList<TimedEvent>();
    private LinkedList<TimedEvent> audioEvents = new LinkedList<TimedEvent>();

    private Action<TimedEvent> onEventConsumed;
    private Action<TimedEvent> onVisualEventConsumed;
    private Action<TimedEvent> onAudioEventConsumed;

    public void Init(TimedEventsQueue timedEventsQueue, TimeContext timeContext, LatencySettings latencySettings)
    {
        // A second call logs an error and keeps the first queue, context and settings.
        if (initialized)
        {
            Debug.LogError("Can't initialize twice", this);
            return;
        }

        this.timedEventsQueue = timedEventsQueue;
        this.timeContext = timeContext;
        this.latencySettings = latencySettings;

        events.AddRange(timedEventsQueue.TimedEvents);
        visualEvents.AddRange(timedEventsQueue.TimedEvents);
        audioEvents.AddRange(timedEventsQueue.TimedEvents);

        // Existing events are copied before subscribing, so every event reaches each list exactly
        // once.
        timedEventsQueue.OnEventAdded += OnNewEvent;
        timedEventsQueue.OnClear += OnClear;

        initialized = true;
    }

    public void RegisterVisualEventAction(Action<TimedEvent> action)
    {
        onVisualEventConsumed += action;
    }

    public void RegisterAudioEventAction(Action<TimedEvent> action)
    {
        onAudioEventConsumed += action;
    }

    public void RegisterEventAction(Action<TimedEvent> action)
    {
        onEventConsumed += action;
    }

    public int GetEventsCount()
    {
        return events.Count;
    }

    public int GetAudioEventsCount()
    {
        return audioEvents.Count;
    }

    public int GetVisualEventsCount()
    {
        return visualEvents.Count;
    }

    /// <summary>
    /// Visual events that passed while the component was disabled are dropped without callbacks;
    /// the initialized guard inside covers the case where OnEnable runs before Init.
    /// </summary>
    private void OnEnable()
    {
        RemovePassedVisualEvents(false);
    }

    private void OnDestroy()
    {
        // The queue field is only set once Init has run, so unsubscribing is skipped otherwise.
        if (initialized)
        {
            timedEventsQueue.OnEventAdded -= OnNewEvent;
            timedEventsQueue.OnClear -= OnClear;
        }
        
        events.Clear();
        visualEvents.Clear();
        audioEvents.Clear();
    }

    private void Update()
    {
        // Nothing to consume once both the logic and the audio events have run out.
        if (events.Count == 0 && audioEvents.Count == 0)
        {
            return;
        }

        float currentTime = timeContext.PreciseTime;

        TimedEvent firstAudioEvent = audioEvents.First?.Value;
        if (firstAudioEvent is not null)
        {
            // Audio leads the target time, e.g. target 10.0 with offset 0.1 fires at 9.9.
            if (currentTime >= firstAudioEvent.TimeRange.TargetTime - latencySettings.TimedEventsOffset)
            {
                // The head is removed before the callback runs, so callbacks already see the
                // reduced count.
                audioEvents.RemoveFirst();
                onAudioEventConsumed?.Invoke(firstAudioEvent);
            }
        }

        TimedEvent firstEvent = events.First?.Value;
        if (firstEvent is not null)
        {
            // Logic events fire on the first frame at or after the target time; only one per
            // frame, so a backlog is worked off over several frames.
            if (currentTime >= firstEvent.TimeRange.TargetTime)
            {
                events.RemoveFirst();
                onEventConsumed?.Invoke(firstEvent);
            }
        }
    }

    private void LateUpdate()
    {
        if (visualEvents.Count == 0)
        {
            return;
        }

        RemovePassedVisualEvents(true);
    }

    public float GetTimeToNextVisualEvent()
    {
        TimedEvent firstVisualEvent = visualEvents.First?.Value;
        if (firstVisualEvent is not null)
        {
            // Seconds until the head visual event is due, e.g. target 10.0, now 9.8, visual offset
            // 0.05 gives 10.0 - 9.75 = 0.25; negative once it is overdue but not yet drained.
            return (float)(firstVisualEvent.TimeRange.TargetTime - (timeContext.PreciseTime - latencySettings.VisualOffsetRelativeToTimedEvents));
        }
        else
        {
            // With no visual event pending, infinity means nothing is ever due.
            return float.PositiveInfinity;
        }
    }

    public int GetNextVisualEventBeat()
    {
        TimedEvent firstVisualEvent = visualEvents.First?.Value;
        if (firstVisualEvent is not null)
        {
            return firstVisualEvent.Beat;
        }
        else
        {
            // Zero is also returned when no visual event is pending.
            return 0;
        }
    }

    private void OnNewEvent(TimedEvent timedEvent)
    {
        events.AddLast(timedEvent);
        visualEvents.AddLast(timedEvent);
        audioEvents.AddLast(timedEvent);
    }

    private void OnClear()
    {
        events.Clear();
        visualEvents.Clear();
        audioEvents.Clear();
    }

    private void RemovePassedVisualEvents(bool notifyConsumed)
    {
        if (!initialized)
        {
            return;
        }

        float currentTime = timeContext.PreciseTime;
        while (visualEvents.Count > 0)
        {
            TimedEvent firstVisualEvent = visualEvents.First?.Value;
            if (firstVisualEvent is not null)
            {
                // Visual events lag the target by the offset, e.g. target 10.0 with offset 0.05 is
                // consumed from 10.05 on; unlike Update, this loop drains every passed event in
                // one call.
                if (currentTime - latencySettings.VisualOffsetRelativeToTimedEvents >= firstVisualEvent.TimeRange.TargetTime)
                {
                    visualEvents.RemoveFirst();
                    if (notifyConsumed)
                    {
                        onVisualEventConsumed?.Invoke(firstVisualEvent);
                    }
                }
                else
                {
                    break;
                }
            }
            else
            {
                break;
            }
        }
    }
}
