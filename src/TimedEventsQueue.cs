/*
 * Keeps a list of pending timed events in insertion order, each built from the current TimeContext
 * and its frame-start time, and notifies listeners on add, remove and clear. The head of the list
 * is the next event. A removed event is remembered as LastRemovedEvent and keeps receiving Update
 * calls, so late inputs can still be measured against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TimedEventsQueue : MonoBehaviour
{
    [SerializeField]
    private ValueProvider<TimeContext> timeContextProvider;

    public IReadOnlyList<TimedEvent> TimedEvents => timedEvents;
    public TimeContext TimeContext => timeContextProvider.Result.GetValue();
    public TimedEvent NextEvent => TimedEvents.FirstOrDefault();
    public TimedEvent LastRemovedEvent { get; private set; }

    public Action<TimedEvent> OnEventAdded { get; set; }

    public Action<TimedEvent> OnEventRemoved { get; set; }

    public Action OnClear { get; set; }

    private List<TimedEvent> timedEvents = new List<TimedEvent>();

    private void Update()
    {
        LastRemovedEvent?.Update();
        // Backward iteration tolerates an event leaving the list during its own Update without
        // skipping the others.
        for (int i = timedEvents.Count - 1; i >= 0; i--)
        {
            timedEvents[i].Update();
        }
    }

    public void AddEvent(TimeRange timeRange, int beat, double dspTime)
    {
        TimedEvent timedEvent = new TimedEvent(timeRange, TimeContext.TimeAtFrameStart, TimeContext, beat, dspTime);

        timedEvents.Add(timedEvent);
        OnEventAdded?.Invoke(timedEvent);
    }

    public void RemoveEvent(TimedEvent timedEvent)
    {
        // Events not in the list are ignored and raise no callback.
        if (timedEvents.Remove(timedEvent))
        {
            LastRemovedEvent = timedEvent;
            OnEventRemoved?.Invoke(timedEvent);
        }
    }

    public void Clear()
    {
        // Forgetting the last removed event means no later trigger compares against it.
        LastRemovedEvent = null;
        timedEvents.Clear();
        OnClear?.Invoke();
    }
}
