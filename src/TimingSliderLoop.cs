/*
 * Spins an indicator one full turn for each interval between the queue's last removed event and
 * its next event, showing how far the current time has moved through that interval.
 */
using UnityEngine;

public class TimingSliderLoop : MonoBehaviour
{
    /// <summary>
    /// Both properties resolve through the provider on every access.
    /// </summary>
    private TimedEventsQueue TimedEventsQueue => rhythmContextProvider.Result.GetValue().TimedEventsQueue;
    private TimeContext TimeContext => rhythmContextProvider.Result.GetValue().TimeContext;

    [SerializeField]
    private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField]
    private Transform timeIndicator;

    private void Update()
    {
        var lastEvent = TimedEventsQueue.LastRemovedEvent;
        var nextEvent = TimedEventsQueue.NextEvent;

        if (lastEvent is null || nextEvent is null)
        {
            return;
        }

        // Fraction of the interval elapsed, e.g. last 4.0, next 4.5, now 4.25 gives 0.5, which is
        // 180 degrees; past the next event it keeps turning beyond 360.
        var t = (float)((TimeContext.PreciseTime - lastEvent.TimeRange.TargetTime) / (nextEvent.TimeRange.TargetTime - lastEvent.TimeRange.TargetTime));
        timeIndicator.transform.rotation = Quaternion.Euler(0, 0, Mathf.LerpUnclamped(0, 360, t));
    }
}
