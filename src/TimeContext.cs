using System;
using UnityEngine;

/// <summary>
/// The gameplay clock, in seconds. It runs with real time, unaffected by Time.timeScale, and
/// stands still while paused, so timed events, tweens and sounds tied to it stop and resume
/// together. Songs are placed on it by comparing the audio clock with it at the start of a frame.
/// Runs before the other scripts so they all read this frame's value.
/// </summary>
[DefaultExecutionOrder(-1000)]
public class TimeContext : MonoBehaviour
{
    // The clock reads clockAtAnchor plus the real time passed since realtimeAnchor, unless paused.
    private double clockAtAnchor;
    private double realtimeAnchor;

    public bool Paused { get; private set; }

    /// <summary>
    /// The clock at the start of the current frame; the same for every reader within a frame.
    /// </summary>
    public double TimeAtFrameStart { get; private set; }

    /// <summary>
    /// How far the clock moved between the starts of the previous and the current frame; zero
    /// while paused.
    /// </summary>
    public double DeltaTime { get; private set; }

    /// <summary>
    /// The clock at the moment of reading, including the part of the frame already passed.
    /// </summary>
    public float PreciseTime => (float)Evaluate(Time.realtimeSinceStartupAsDouble);

    public event Action<bool> OnPauseChanged;
    public event Action OnPaused;
    public event Action OnUnpaused;

    private void Awake()
    {
        realtimeAnchor = Time.unscaledTimeAsDouble;
    }

    private void OnEnable()
    {
        TimeAtFrameStart = Evaluate(Time.unscaledTimeAsDouble);
    }

    private void Update()
    {
        double previous = TimeAtFrameStart;
        TimeAtFrameStart = Evaluate(Time.unscaledTimeAsDouble);
        DeltaTime = TimeAtFrameStart - previous;
    }

    /// <summary>
    /// Stops the clock where it stands now. Does nothing when already paused.
    /// </summary>
    public void Pause()
    {
        if (Paused)
        {
            return;
        }

        double now = Time.realtimeSinceStartupAsDouble;
        clockAtAnchor = Evaluate(now);
        realtimeAnchor = now;
        Paused = true;

        OnPaused?.Invoke();
        OnPauseChanged?.Invoke(true);
    }

    /// <summary>
    /// Lets the clock run on from where it stopped. Does nothing when not paused.
    /// </summary>
    public void Unpause()
    {
        if (!Paused)
        {
            return;
        }

        realtimeAnchor = Time.realtimeSinceStartupAsDouble;
        Paused = false;

        OnUnpaused?.Invoke();
        OnPauseChanged?.Invoke(false);
    }

    private double Evaluate(double realtime)
    {
        // Never earlier than the anchor, so a reading can't go below the value at the last pause
        // change.
        return Paused ? clockAtAnchor : clockAtAnchor + Math.Max(0d, realtime - realtimeAnchor);
    }
}
