/*
 * Collects the rhythm components and starts or resumes them together: BeatSystem, the beat and
 * half-beat event queues, the event generator and the timing context. `NotifySongStarted` resets
 * the beat clock and both queues, then syncs game time to the song's DSP start and pregenerates
 * events. Pause and Unpause drive BeatSystem, then either rebuild events or shift their DSP times.
 * `LayeredTimedEventsQueue` merges several queues into one list sorted by target time, so callers
 * can read the next event across beats and half-beats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

/// <summary>
/// Contains the context related to rhythmic timing and song synchronization.
/// </summary>
public class RythmContext : MonoBehaviour, IValueProvider<RythmContext>, IValueProvider<TimeContext>
{
    [field: SerializeField]
    public TimeContext TimeContext { get; private set; }

    [field: SerializeField]
    public BeatSystem BeatSystem { get; private set; }

    [field: SerializeField]
    public TimeWindowManager TimeWindowManager { get; private set; }

    [field: SerializeField]
    public BeatActionsManager BeatActionsManager { get; private set; }

    [field: SerializeField]
    public TimedEventsTriggering TimedEventsTriggering { get; private set; }

    [field: SerializeField]
    public TimedEventsQueue TimedEventsQueue { get; private set; }

    [field: SerializeField]
    public TimedEventsQueue HalfBeatTimedEventsQueue { get; private set; }

    [field: SerializeField]
    public SongBeatEventsGenerator EventsGenerator { get; private set; }

    [field: SerializeField]
    public LatencySettings LatencySettings { get; set; }

    [field: SerializeField]
    public MusicController MusicController { get; private set; }

    [field: SerializeField]
    public BeatSoundsScheduler BeatSoundsScheduler { get; private set; }

    /// <summary>
    /// Built in Awake from the two serialized queues, beat queue first.
    /// </summary>
    public LayeredTimedEventsQueue HalfBeatBasedEventsQueue { get; private set; }

    /// <summary>
    /// Receives the manager that was replaced, so listeners can move their subscriptions.
    /// </summary>
    public delegate void Change(TimeWindowManager oldTimeWindowManager);
    public Change OnChanged { get; set; }

    public RythmContext GetValue()
    {
        return this;
    }

    private void Awake()
    {
        this.HalfBeatBasedEventsQueue = new LayeredTimedEventsQueue(TimedEventsQueue, HalfBeatTimedEventsQueue);
        // Start fills the merged list and subscribes to both queues, so NextEvent is valid before
        // the first Update.
        this.HalfBeatBasedEventsQueue.Start();
    }

    private void Update()
    {
        //remove event before the player does a mistake, for the queue manager to not count mistakes.
        TimedEvent curr = HalfBeatBasedEventsQueue.NextEvent;
        // Drops the next event once frame time is more than 20 units past its target. Only one
        // event can go per frame.
        if (curr != null && curr.TimeRange.TargetTime - TimeContext.TimeAtFrameStart < -20)
            HalfBeatBasedEventsQueue.RemoveEvent(curr);
    }

    public void SetTimeWindowManager(TimeWindowManager timeWindowManager)
    {
        TimeWindowManager old = this.TimeWindowManager;
        this.TimeWindowManager = timeWindowManager;
        OnChanged?.Invoke(old);
    }

    public void NotifySongStarted(float bpm, float offset, double dspTime)
    {
        // BPM and offset must be set before NotifyNewSongStarted and before pregenerating, because
        // beat times depend on them. The first beat's OnBeat is suppressed.
        BeatSystem.SetBPM(bpm);
        BeatSystem.SetOffset(offset);
        BeatSystem.SkipNextBeat();
        BeatSystem.NotifyNewSongStarted(dspTime);
        TimedEventsQueue.Clear();
        HalfBeatTimedEventsQueue.Clear();
        // The queues are cleared before Rebuild so the merged list is empty.
        HalfBeatBasedEventsQueue.Rebuild();

        // Maps the song's DSP start onto game time. For example, song DSP 100.5, DSP at frame
        // start 100.0 and frame time 30 give 30.5.
        float gameTimeSync = (float)(dspTime - SmoothDSP.ValueOnFrameStart) + (float)TimeContext.TimeAtFrameStart;

        EventsGenerator.SetGameTimeStart(gameTimeSync);
        // With currentBeat reset to -1, this generates beats 0 through 9.
        EventsGenerator.PregenerateEvents();
    }

    public void Pause(double currentDspTime)
    {
        BeatSystem.Pause(currentDspTime);
    }

    public double Unpause(double currentDspTime, bool regenerateEvents = false)
    {
        // Returns 0 when not paused.
        if (!BeatSystem.Paused)
            return 0;

        var unpauseResult = BeatSystem.Unpause(currentDspTime);

        var passedTime = unpauseResult.time;
        var pauseLength = unpauseResult.pauseLength;

        // How far the given DSP time is past the DSP value at frame start.
        var currentDspTimeOnFrameStart = currentDspTime - SmoothDSP.ValueOnFrameStart;

        // Sets the game-time start so the song position at pause lines up with now. For example,
        // frame time 50, 4 s passed and a 0 offset give 46.
        EventsGenerator.SetGameTimeStart((float)(TimeContext.TimeAtFrameStart - (passedTime - currentDspTimeOnFrameStart)));

        if (regenerateEvents)
        {
            // Both queues are cleared before Rebuild so the merged list reflects the emptied queues.
            TimedEventsQueue.Clear();
            HalfBeatTimedEventsQueue.Clear();
            HalfBeatBasedEventsQueue.Rebuild();
            EventsGenerator.PregenerateEvents();
        }
        else {
            // Events keep their game-time targets, but their DSP times move by the pause length to
            // match BeatSystem's shifted start.
            foreach (var e in HalfBeatBasedEventsQueue.TimedEvents)
                e.DspTime += pauseLength;
        }

        // Song-relative seconds at the moment of the pause.
        return passedTime;
    }
    #region APIs

    TimeContext IValueProvider<TimeContext>.GetValue()
    {
        return TimeContext;
    }
    #endregion
}

/// <summary>
/// Merges any number of TimedEventsQueues into one list ordered by target time, rebuilt whenever
/// any layer adds or removes an event.
/// </summary>
public class LayeredTimedEventsQueue
{
    public IReadOnlyList<TimedEvent> TimedEvents { get; private set; }

    /// <summary>
    /// Returns null when the merged list is empty.
    /// </summary>
    public TimedEvent NextEvent => TimedEvents.FirstOrDefault();

    private TimedEventsQueue[] timedEventsQueues;

    public event Action<TimedEvent> OnEventAdded;
    public event Action OnChanged;

    public LayeredTimedEventsQueue(params TimedEventsQueue[] timedEventsQueues)
    {
        this.timedEventsQueues = timedEventsQueues;
    }

    public void Start()
    {
        RecreateTimedEventsArray();

        foreach (var queue in timedEventsQueues)
        {
            queue.OnEventAdded += OnQueueEventAdded;
            queue.OnEventRemoved += OnQueueEventRemoved;

            // This handler is subscribed after OnQueueEventAdded, so OnEventAdded listeners
            // already see the rebuilt list.
            queue.OnEventAdded += timedEvent =>
            {
                OnEventAdded?.Invoke(timedEvent);
            };
        }
    }

    private void OnQueueEventAdded(TimedEvent timedEvent)
    {
        RecreateTimedEventsArray();
    }

    private void OnQueueEventRemoved(TimedEvent @event)
    {
        RecreateTimedEventsArray();
    }

    private void RecreateTimedEventsArray()
    {
        // OrderBy is stable, so events with equal target times keep layer order, earliest layer
        // first.
        TimedEvents = timedEventsQueues
            .SelectMany(x => x.TimedEvents)
            .OrderBy(x => x.TimeRange.TargetTime)
            .ToList();

        OnChanged?.Invoke();
    }

    public void Rebuild()
    {
        RecreateTimedEventsArray();
    }

    public void RemoveEvent(TimedEvent timedEvent)
    {
        foreach (var queue in timedEventsQueues)
        {
            // The event is removed from every layer, whichever one holds it.
            queue.RemoveEvent(timedEvent);
        }

        RecreateTimedEventsArray();
    }
}
