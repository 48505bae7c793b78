using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Ties the player's inputs to the beat windows of the timed events queue and tells whether a beat
/// is taken.
/// An input that falls inside a window is scheduled on that window's event. Before the event's
/// target time it waits for the target; on or after the target it runs at once. One action waits
/// per beat: a later input in the same window replaces it, so the latest input wins. When the
/// action runs, the event leaves the queue, so the window is not closed a second time without
/// action, and the beat stays occupied by the action until the next beat's window opens.
/// Runs before the default order, after the time context, so a waiting action runs in the frame
/// that reaches its target before anything closes the window as missed.
/// </summary>
[DefaultExecutionOrder(-100)]
public class BeatActionsManager : MonoBehaviour
{
    [SerializeField]
    private TimedEventsTriggering timedEventsTriggering;
    [SerializeField]
    private TimedEventsQueue timedEventsQueue;

    private ScheduledAction pendingAction;
    private TimedEvent occupiedEvent;
    private string occupyingActionID;

    /// <summary>
    /// Raised for every input handed to ScheduleAction, whether or not it landed in a window, with
    /// the input's latency.
    /// </summary>
    public Action<ScheduledAction> OnTryScheduleAction { get; set; }

    private TimeContext TimeContext => timedEventsQueue.TimeContext;

    private void Update()
    {
        if (pendingAction != null)
        {
            TimedEvent hitEvent = pendingAction.TriggerResult.HitTimedEvent;

            if (!timedEventsQueue.TimedEvents.Contains(hitEvent))
            {
                // The event left the queue without this manager, for example when the queue was
                // cleared for a new song; the waiting action goes with it.
                CancelPendingAction();
            }
            else if (TimeContext.TimeAtFrameStart >= hitEvent.TimeRange.TargetTime)
            {
                Execute(pendingAction);
            }
        }

        ReleaseFinishedOccupation();
    }

    /// <summary>
    /// True when an input made now would land in the window of the queue's next event. A custom
    /// window replaces the event's own allowed times before and after the target.
    /// </summary>
    public bool CanScheduleAction(out TimedEventTriggerResult triggerResult, TimeWindow customTimeWindow = null)
    {
        return timedEventsTriggering.CanTrigger(out triggerResult, customTimeWindow);
    }

    /// <summary>
    /// Schedules onTrigger on the beat window the input falls in. Outside any window nothing is
    /// scheduled and the result reports the failure. onTrigger gets the trigger result of the
    /// moment of input, so its latency is the player's.
    /// </summary>
    public ScheduleResult ScheduleAction(string actionID, Action<TimedEventTriggerResult> onTrigger, TimeWindow customTimeWindow = null)
    {
        ReleaseFinishedOccupation();

        TimedEventTriggerResult triggerResult = timedEventsTriggering.TriggerCurrentEvent(customTimeWindow);
        ScheduledAction scheduledAction = new ScheduledAction(actionID, onTrigger, triggerResult);

        OnTryScheduleAction?.Invoke(scheduledAction);

        if (!triggerResult.Success)
        {
            return new ScheduleResult(false, triggerResult.Latency, triggerResult.Timing, false);
        }

        // Latest input wins: an action still waiting on this beat is dropped.
        if (pendingAction != null)
        {
            CancelPendingAction();
        }

        pendingAction = scheduledAction;
        occupiedEvent = triggerResult.HitTimedEvent;
        occupyingActionID = actionID;

        bool executeNow = TimeContext.TimeAtFrameStart >= triggerResult.HitTimedEvent.TimeRange.TargetTime;
        if (executeNow)
        {
            Execute(scheduledAction);
        }

        return new ScheduleResult(true, triggerResult.Latency, triggerResult.Timing, executeNow);
    }

    /// <summary>
    /// Drops the action waiting for its beat, whatever its ID. An action that already ran is not
    /// affected.
    /// </summary>
    public void CancelScheduleAction()
    {
        if (pendingAction != null)
        {
            CancelPendingAction();
        }
    }

    /// <summary>
    /// Drops the waiting action only when it was scheduled under actionID.
    /// </summary>
    public void CancelScheduleAction(string actionID)
    {
        if (pendingAction != null && pendingAction.ActionID == actionID)
        {
            CancelPendingAction();
        }
    }

    /// <summary>
    /// Frees the beat, so it no longer counts as taken by an action.
    /// </summary>
    public void ClearBeatOccupation()
    {
        occupiedEvent = null;
        occupyingActionID = null;
    }

    /// <summary>
    /// True from scheduling an action until the next beat's window opens, unless cleared.
    /// </summary>
    public bool BeatOccupied()
    {
        ReleaseFinishedOccupation();
        return occupyingActionID != null;
    }

    public bool BeatOccupiedBy(string actionID)
    {
        ReleaseFinishedOccupation();
        return occupyingActionID != null && occupyingActionID == actionID;
    }

    private void Execute(ScheduledAction scheduledAction)
    {
        pendingAction = null;

        // The beat is taken: its event leaves the queue before the action runs, so the action sees
        // the next beat as the queue's head.
        timedEventsQueue.RemoveEvent(scheduledAction.TriggerResult.HitTimedEvent);

        scheduledAction.OnTrigger?.Invoke(scheduledAction.TriggerResult);
    }

    private void CancelPendingAction()
    {
        if (occupyingActionID == pendingAction.ActionID && occupiedEvent == pendingAction.TriggerResult.HitTimedEvent)
        {
            ClearBeatOccupation();
        }

        pendingAction = null;
        timedEventsTriggering.CancelTrigger();
    }

    /// <summary>
    /// An occupation held by an action that already ran ends when the window of the beat after the
    /// occupied one opens; with no later beat queued, when the occupied window ends.
    /// </summary>
    private void ReleaseFinishedOccupation()
    {
        if (occupiedEvent == null || pendingAction != null)
        {
            return;
        }

        TimedEvent nextEvent = timedEventsQueue.TimedEvents
            .Where(x => x.TimeRange.TargetTime > occupiedEvent.TimeRange.TargetTime)
            .OrderBy(x => x.TimeRange.TargetTime)
            .FirstOrDefault();
        double occupationEnd = nextEvent != null ? nextEvent.TimeRange.Begin : occupiedEvent.TimeRange.End;

        if (TimeContext.TimeAtFrameStart >= occupationEnd)
        {
            ClearBeatOccupation();
        }
    }

    /// <summary>
    /// One input handed to ScheduleAction. TargetTime is the target of the event the latency refers
    /// to, positive infinity when the queue was empty; Latency is then negative infinity.
    /// </summary>
    public class ScheduledAction
    {
        public string ActionID { get; }
        public float Latency => TriggerResult.Latency;
        public double TargetTime => TriggerResult.LatencyReferredTimedEvent?.TimeRange.TargetTime ?? double.PositiveInfinity;

        internal Action<TimedEventTriggerResult> OnTrigger { get; }
        internal TimedEventTriggerResult TriggerResult { get; }

        internal ScheduledAction(string actionID, Action<TimedEventTriggerResult> onTrigger, TimedEventTriggerResult triggerResult)
        {
            ActionID = actionID;
            OnTrigger = onTrigger;
            TriggerResult = triggerResult;
        }
    }
}
