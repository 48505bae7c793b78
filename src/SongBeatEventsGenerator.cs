using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Immutable outcome of scheduling an action: success flag, latency, timing category and whether it
/// ran immediately.
/// </summary>
public class ScheduleResult
{
    public bool Success { get; }
    public float Latency { get; }
    public TimedEvent.Timing Timing { get; }
    public bool ExecutedInstantly { get; }

    public ScheduleResult(bool success, float latency, TimedEvent.Timing timing, bool executedImmediately)
    {
        Success = success;
        Latency = latency;
        Timing = timing;
        ExecutedInstantly = executedImmediately;
    }
}


public class SongBeatEventsGenerator : MonoBehaviour
{
    [SerializeField]
    private BeatSystem beatSystem;

    [SerializeField]
    private TimedEventsQueue timedEventsQueue;

    [SerializeField]
    private TimedEventsQueue halfBeatTimedEventsQueue;

    [SerializeField]
    private float timeOffset;

    [SerializeField]
    private float allowedTimeBefore = 0.1f, allowedTimeAfter = 0.075f;

    [SerializeField]
    private RythmContext rhythmContext;

    /// <summary>
    /// While 0, beats do not generate events; it is set by RythmContext on song start and unpause.
    /// </summary>
    float gameTimeStart;

    /// <summary>
    /// When set and not returning null, its window overrides the serialized before and after times.
    /// </summary>
    Func<TimeWindow> timeWindowProvider;

    LatencySettings LatencySettings => rhythmContext.LatencySettings;

    private void Start()
    {
        beatSystem.OnBeat += () =>
        {
            if (gameTimeStart == 0)
                return;

            // Keeps a rolling lookahead: each beat generates the event eight beats ahead.
            GenerateEventForBeat(beatSystem.CurrentBeat + 8);
        };
    }
    public void SetTimeWindow(float allowedTimeBeforeBeat, float allowedTimeAfterBeat)
    {
        this.allowedTimeBefore = allowedTimeBeforeBeat;
        this.allowedTimeAfter = allowedTimeAfterBeat;
    }

    public void SetTimeWindowProvider(Func<TimeWindow> timeWindowProvider)
    {
        this.timeWindowProvider = timeWindowProvider; 
    }

    public void PregenerateEvents()
    {
        // Fills beats CurrentBeat+1 to CurrentBeat+10. Beats that already exist are skipped in
        // GenerateEventForBeat.
        for (var i = 0; i < 10; i++)
        {
            GenerateEventForBeat(beatSystem.CurrentBeat + i + 1);
        }
    }

    public void SetGameTimeStart(float gameTimeStart)
    {
        this.gameTimeStart = gameTimeStart;
    }

    private void GenerateEventForBeat(int beat)
    {
        // Duplicates are checked only in the beat queue; the half-beat event is always added with
        // it, so both queues stay in step.
        if (timedEventsQueue.TimedEvents.Any(x => x.Beat == beat))
            return;

        var currentTimeWindow = timeWindowProvider?.Invoke();
        var allowedTimeBefore = currentTimeWindow?.AllowedTimeBefore ?? this.allowedTimeBefore;
        var allowedTimeAfter = currentTimeWindow?.AllowedTimeAfter ?? this.allowedTimeAfter;

        float localBeatTime = beatSystem.GetBeatTime(beat);
        double beatDspTime = beatSystem.GetBeatDSPTime(beat);

        // The half-beat falls half a beat after the beat on the DSP clock.
        double halfBeatDspTime = beatDspTime + beatSystem.SecondsPerBeat / 2.0f;

        // Converts to game time. For example, start 30, beat 2 at 120 bpm (1.0 s), timeOffset 0
        // and a latency offset of 0.05 give 31.05.
        float beatTime = gameTimeStart + localBeatTime + timeOffset + LatencySettings.TimedEventsOffset;

        var timedEvent = new TimeRange(
            beatTime,
            allowedTimeBefore,
            allowedTimeAfter
        );

        var halfBeatTimedEvent = new TimeRange(
            beatTime + beatSystem.SecondsPerBeat / 2.0f,
            allowedTimeBefore,
            allowedTimeAfter
        );

        // Both events carry the same beat index.
        timedEventsQueue.AddEvent(timedEvent, beat, beatDspTime);
        halfBeatTimedEventsQueue.AddEvent(halfBeatTimedEvent, beat, halfBeatDspTime);
    }
}
