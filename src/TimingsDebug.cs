/*
 * Records timing samples from player input scheduling and target times of queued events, keeping
 * only about the last 100 time units of each and appending every entry to a log file under Logs in
 * the working directory. Start subscribes to both sources and opens the writers; OnDestroy undoes
 * both. Input timings feed the latency statistics: an average over the last N samples, and an
 * average and standard deviation over samples within a time window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class TimingsDebug : MonoBehaviour
{
    public Action<Timing> OnNewTiming { get; set; }

    public LinkedList<Timing> PlayerInputTimings => playerInputsTimings;
    public TimeContext TimeContext => timedEventsQueue.TimeContext;

    private string LogsDirPath => "Logs";
    private string InputTimingsLogFilePath => LogsDirPath + "/Timings.log";
    private string BeatTimesLogFilePath => LogsDirPath + "/BeatTimes.log";

    [SerializeField]
    private BeatActionsManager beatActionsManager;
    [SerializeField]
    private TimedEventsQueue timedEventsQueue;

    private LinkedList<Timing> playerInputsTimings = new LinkedList<Timing>();
    private LinkedList<double> beatTimes = new LinkedList<double>();

    /// <summary>
    /// Span kept in both lists, measured between the newest and oldest entry.
    /// </summary>
    private float timeRange = 100;

    private StreamWriter inputTimingsLogFile;
    private StreamWriter beatTimesLogFile;

    private void Start()
    {
        beatActionsManager.OnTryScheduleAction += OnTryScheduleAction;
        timedEventsQueue.OnEventAdded += OnEventAdded;

        if (!Directory.Exists(LogsDirPath))
        {
            Directory.CreateDirectory(LogsDirPath);
        }

        inputTimingsLogFile = new StreamWriter(InputTimingsLogFilePath);
        beatTimesLogFile = new StreamWriter(BeatTimesLogFilePath);
    }

    private void OnDestroy()
    {
        beatActionsManager.OnTryScheduleAction -= OnTryScheduleAction;
        timedEventsQueue.OnEventAdded -= OnEventAdded;

        inputTimingsLogFile.Close();
        beatTimesLogFile.Close();
    }

    /// <summary>
    /// Calculates average latency using player's input timings.
    /// </summary>
    public float CalculateAverageLatencyBySamples(int samples)
    {
        // Keeps the most recent samples valid entries, in insertion order, and averages their
        // latency; zero when none qualify.
        var relevantTimings = playerInputsTimings
            .Where(x => IsSampleValid(x))
            .TakeLast(samples)
            .Select(x => x.Latency);

        if (relevantTimings.Count() == 0)
        {
            return 0;
        }

        return relevantTimings.Average();
    }

    /// <summary>
    /// Calculates average latency using player's input timings.
    /// </summary>
    public float CalculateAverageLatencyByTime(float timeRange)
    {
        var relevantTimings = GetSamplesInTimeRange(timeRange);

        if (relevantTimings.Count() == 0)
        {
            return 0;
        }

        return relevantTimings.Average();
    }

    /// <summary>
    /// Calculates latency standard deviation using player's input timings.
    /// </summary>
    public float CalculateLatencyStandardDeviationByTime(float time)
    {
        var relevantTimings = GetSamplesInTimeRange(time);

        if (relevantTimings.Count() == 0)
        {
            return 0;
        }

        float averageLatency = relevantTimings.Average();
        // Population standard deviation, dividing by the count: latencies 0.01 and 0.03 give mean
        // 0.02, squared deviations 0.0001 each, sqrt(0.0002/2) = 0.01.
        return Mathf.Sqrt(relevantTimings.Select(x => Mathf.Pow(x - averageLatency, 2)).Sum() / relevantTimings.Count());
    }

    private bool IsSampleValid(Timing timing)
    {
        // Infinite latency or target time marks a sample with nothing to compare against.
        return timing.Latency != float.NegativeInfinity && timing.TargetTime != double.PositiveInfinity;
    }

    private IEnumerable<float> GetSamplesInTimeRange(float timeRange)
    {
        return playerInputsTimings
            .Where(x => IsSampleValid(x) && TimeContext.TimeAtFrameStart - x.Time <= timeRange)
            .Select(x => x.Latency);
    }

    private void OnTryScheduleAction(BeatActionsManager.ScheduledAction scheduledAction)
    {
        // Inputs without a latency or target time are neither stored nor logged.
        if (scheduledAction.Latency == float.NegativeInfinity || scheduledAction.TargetTime == double.PositiveInfinity)
        {
            return;
        }

        var timing = new Timing((float)TimeContext.TimeAtFrameStart, scheduledAction.TargetTime, scheduledAction.Latency, scheduledAction.ActionID);
        playerInputsTimings.AddLast(timing);

        // Drops the oldest timings while the span exceeds the limit, e.g. newest 250 and oldest
        // 140 removes the oldest; the loop always stops, because a single entry has a span of
        // zero.
        while (playerInputsTimings.Last.Value.Time - playerInputsTimings.First.Value.Time > timeRange)
        {
            playerInputsTimings.RemoveFirst();
        }

        inputTimingsLogFile.WriteLine($"{timing.Time:0.000}");
        // Flushing after each line keeps the file current without waiting for Close.
        inputTimingsLogFile.Flush();

        OnNewTiming?.Invoke(timing);
    }

    private void OnEventAdded(TimedEvent timedEvent)
    {
        beatTimes.AddLast(timedEvent.TimeRange.TargetTime);

        // Same trimming rule as for input timings, applied to event target times.
        while (beatTimes.Last.Value - beatTimes.First.Value > timeRange)
        {
            beatTimes.RemoveFirst();
        }

        beatTimesLogFile.WriteLine($"{timedEvent.TimeRange.TargetTime:0.000}");
        beatTimesLogFile.Flush();
    }

    public struct Timing
    {
        public double Time { get; }
        public double TargetTime { get; }
        public float Latency { get; }
        public string ActionID { get; }

        /// <summary>
        /// Time arrives as float, so the stored double only carries float precision.
        /// </summary>
        public Timing(float time, double targetTime, float latency, string actionID)
        {
            Time = time;
            TargetTime = targetTime;
            Latency = latency;
            ActionID = actionID;
        }
    }
}
