/*
 * Plays one AudioClip per Track.Bar, each on a pooled AudioSource scheduled against the DSP clock
 * at the bar's start and end times. Segments live in a dictionary keyed by bar, so a bar has at
 * most one, and scheduling a bar again disposes the old segment first. Disposing stops the source
 * and returns it to the pool, and it happens on the track's OnBarFinished event, on cancel, on
 * Stop and on track changes. Volume and pitch are stored so new segments pick them up, and pause,
 * unpause, save and load pass the caller's DSP time to every segment.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SegmentsPlayer
{
    private readonly AudioSourcesPool audioSourcesPool;
    private Track track;

    /// <summary>
    /// Upper bound in seconds for the lead-in buffer that Segment.GetTimeBuffer computes for long
    /// clips.
    /// </summary>
    public static float MaxTimeBuffer => 0.25f;

    public AudioSource CurrentAudioSource
    {
        get
        {
            // Between bars GetCurrentBar returns null, and there is no current source.
            if (track?.GetCurrentBar() is Track.Bar bar)
            {
                return segments[bar].AssignedAudioSource;
            }
            return null;
        }
    }

    public float Volume { get; private set; } = 1;
    public float Pitch { get; private set; } = 1;

    private readonly Dictionary<Track.Bar, Segment> segments = new();

    public SegmentsPlayer(AudioSourcesPool audioSourcesPool)
    {
        this.audioSourcesPool = audioSourcesPool;
    }

    public void AssignTrack(Track track)
    {
        // Unsubscribing and disposing before taking the new track means no segment or handler of
        // the old track outlives the switch.
        ClearTrack();

        this.track = track;
        track.OnBarFinished += OnBarFinished;
    }

    public void ClearTrack()
    {
        if (track != null)
        {
            track.OnBarFinished -= OnBarFinished;
            track = null;
        }
        DisposeAllBars();
    }

    public void SetVolume(float volume)
    {
        Volume = volume;
        foreach (var segment in segments.Values)
        {
            // Applies to every live segment, so sources that are already scheduled follow the
            // change as well as future ones.
            segment.AssignedAudioSource.volume = volume;
        }
    }

    public void SetPitch(float pitch)
    {
        Pitch = pitch;
        foreach (var segment in segments.Values)
        {
            segment.AssignedAudioSource.pitch = pitch;
        }
    }

    public void ReevaluateBarLength(Track.Bar bar)
    {
        if (segments.ContainsKey(bar))
        {
            // Pushes the bar's current EndTime to its scheduled source, for example after
            // TrimEndTo has shortened the bar's duration.
            segments[bar].AssignedAudioSource.SetScheduledEndTime(bar.EndTime);
        }
    }

    public void ScheduleSegment(Track.Bar bar, AudioClip clip)
    {
        if (segments.ContainsKey(bar))
        {
            // The old segment's source goes back to the pool first, so two sources never play the
            // same bar.
            DisposeBar(bar);
        }

        double dspTime = SmoothDSP.CalculateCurrentDSPTime();
        Segment newSegment = new Segment(bar, clip);
        // Volume and pitch are set after scheduling and always take the player's stored values,
        // not whatever the pooled source last had.
        newSegment.SchedulePlay(audioSourcesPool.GetFreeAudioSource(), dspTime);
        newSegment.AssignedAudioSource.volume = Volume;
        newSegment.AssignedAudioSource.pitch = Pitch;
        segments[bar] = newSegment;
    }

    public void CancelSegment(Track.Bar bar)
    {
        DisposeBar(bar);
    }

    public void Pause(double currentDspTime)
    {
        foreach (var segment in segments.Values)
        {
            segment.Pause(currentDspTime);
        }
    }

    public void Unpause(double currentDspTime)
    {
        foreach (var segment in segments.Values)
        {
            segment.Unpause(currentDspTime);
        }
    }

    public void SaveState(double currentDspTime)
    {
        foreach (var segment in segments.Values)
        {
            segment.SaveState(currentDspTime);
        }
    }

    public void LoadState(double currentDspTime)
    {
        foreach (var segment in segments.Values)
        {
            segment.LoadState(currentDspTime);
        }
    }

    public void Stop()
    {
        DisposeAllBars();
    }

    private void OnBarFinished(Track.Bar bar)
    {
        DisposeBar(bar);
    }

    private void DisposeAllBars()
    {
        // Iterates over a copy of the keys because DisposeBar removes entries, which cannot happen
        // while the dictionary itself is being enumerated.
        foreach (var currentKey in segments.Keys.ToArray())
        {
            DisposeBar(currentKey);
        }
        segments.Clear();
    }

    /// <summary>
    /// Bars with no segment are ignored, so disposing the same bar twice, for example by
    /// CancelSegment and then OnBarFinished, does nothing the second time.
    /// </summary>
    public void DisposeBar(Track.Bar bar)
    {
        if (segments.ContainsKey(bar))
        {
            var segment = segments[bar];
            segment.Cancel();
            audioSourcesPool.ReturnAudioSource(segment.AssignedAudioSource);
            segments.Remove(bar);
        }
    }

    /// <summary>
    /// Binds one bar and clip to a source. AssignedAudioSource is set only by SchedulePlay, and
    /// until then Pause, SaveState, LoadState and Cancel do nothing.
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// Seconds into the bar at the last save, clamped so it is never negative.
        /// </summary>
        private float pausedDspLocalTime;

        public Track.Bar Bar { get; }
        public AudioClip Clip { get; }
        public AudioSource AssignedAudioSource { get; private set; }

        public Segment(Track.Bar bar, AudioClip clip)
        {
            Bar = bar;
            Clip = clip;
        }

        public void SchedulePlay(AudioSource audioSource, double dspTime)
        {
            Cancel();

            AssignedAudioSource = audioSource;
            float timeBuffer = GetTimeBuffer(Bar.StartTime, dspTime);
            audioSource.clip = Clip;
            audioSource.time = timeBuffer;
            // Playback is delayed by the buffer and the clip is skipped ahead by the same amount,
            // so the clip stays aligned with the bar's timeline even when the start is close or
            // already past.
            audioSource.PlayScheduled(Bar.StartTime + timeBuffer);
            audioSource.SetScheduledEndTime(Bar.EndTime);
        }

        public void Pause(double currentDspTime)
        {
            if (AssignedAudioSource != null)
            {
                AssignedAudioSource.Stop();
                SaveState(currentDspTime);
            }
        }

        public void Unpause(double dspTime)
        {
            LoadState(dspTime);
        }

        public void SaveState(double currentDspTime)
        {
            if (AssignedAudioSource != null)
            {
                // A save taken before the bar begins stores 0, so the bar later resumes from the
                // clip's start.
                pausedDspLocalTime = Mathf.Max(0, (float)(currentDspTime - Bar.StartTime));
            }
        }

        public void LoadState(double dspTime)
        {
            if (AssignedAudioSource == null)
            {
                return;
            }

            AssignedAudioSource.Stop();
            // Reschedules from the saved offset with the same buffer rule as SchedulePlay. It
            // reads Bar.StartTime as it is at call time, so any time shift already applied to the
            // bar moves the resume point too.
            double startTime = Bar.StartTime + pausedDspLocalTime;
            float timeBuffer = GetTimeBuffer(startTime, dspTime);
            AssignedAudioSource.time = pausedDspLocalTime + timeBuffer;
            AssignedAudioSource.PlayScheduled(startTime + timeBuffer);
            AssignedAudioSource.SetScheduledEndTime(Bar.EndTime);
        }

        public void Cancel()
        {
            if (AssignedAudioSource != null)
            {
                AssignedAudioSource.Stop();
            }
        }

        private float GetTimeBuffer(double startTime, double dspTime)
        {
            // Example: a 34 s clip gives InverseLerp 0.5 and maxBuffer 0.175. A start 0.05 s ahead
            // gives a buffer of 0.125, a start 1 s ahead gives 0, and a start in the past gives
            // the full 0.175. Playback therefore begins at least maxBuffer after dspTime.
            float maxBuffer = Mathf.Lerp(0.1f, MaxTimeBuffer, Mathf.InverseLerp(8, 60, Clip.length));
            return maxBuffer - Mathf.Clamp((float)(startTime - dspTime), 0, maxBuffer);
        }
    }
}
