using UnityEngine;

/// <summary>
/// One clock for every beat pulse in the scene. Each visual beat, shifted by the visual latency
/// offset, starts a pulse, and GetPulseProgress tells how far the current pulse has run, so many
/// lights can fade together without each following the beat on its own.
/// </summary>
public class PulseEventGenerator : Singleton<PulseEventGenerator>
{
    private RythmContext rhythmContext;
    private double pulseStartTime = double.NegativeInfinity;

    private void Start()
    {
        // The context is read in Start, so GameManager.Instance must exist by then.
        rhythmContext = GameManager.Instance.RhythmContext;

        TimedEventsQueueConsumer eventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        eventsConsumer.Init(rhythmContext.TimedEventsQueue, rhythmContext.TimeContext, rhythmContext.LatencySettings);
        eventsConsumer.RegisterVisualEventAction(OnVisualEvent);
    }

    /// <summary>
    /// 0 at the moment of a pulse, rising linearly to 1 one beat later and staying there. Before the
    /// first pulse it is 1, the settled state.
    /// </summary>
    public float GetPulseProgress()
    {
        if (rhythmContext == null || double.IsNegativeInfinity(pulseStartTime))
        {
            return 1f;
        }

        double sincePulse = rhythmContext.TimeContext.PreciseTime - pulseStartTime;
        return Mathf.Clamp01((float)(sincePulse / rhythmContext.BeatSystem.SecondsPerBeat));
    }

    private void OnVisualEvent(TimedEvent timedEvent)
    {
        // The pulse is dated from the event's visual time rather than the frame that noticed it, so
        // frame timing does not shift the fade.
        pulseStartTime = timedEvent.TimeRange.TargetTime + rhythmContext.LatencySettings.VisualOffsetRelativeToTimedEvents;
    }
}
