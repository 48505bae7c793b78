/*
 * Shows a zoomed waveform window over part of a song, with beat markers, a playback indicator and
 * an outline that pulses on the beat. SetClip stores the clip and beat settings, builds the
 * waveform and sets the window. The other setters change one value and redraw through
 * UpdateDisplay, which does nothing until a clip is set. Every window passes through
 * CorrectStartEndRange, and mouse changes are mapped from window-local to song-normalized progress
 * before OnChangedWithMouse is raised.
 */
using System;
using SongConfigurationUIElements;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.UI;

public class WaveformCloseup : MonoBehaviour
{
    [SerializeField]
    private WaveformImage waveformImage;
    [SerializeField]
    private WaveformBeatMarkers waveformBeatMarkers;
    [SerializeField]
    private SongConfigurationUIElements.PlaybackArea playbackArea;
    [SerializeField]
    private PlaybackAreaInputHandler playbackAreaInputHandler;
    [SerializeField]
    private Image rhythmIndicatorOutline;

    private AudioClip audioClip;

    private float segmentStartSongTime;
    private float segmentEndSongTime;
    private float bpm;
    private float normalizedBeatOffset;
    private float songProgress;
    private Color rhythmIndicatorOutlineColor;

    /// <summary>
    /// A negative trim means no bound on that side, so start falls back to 0 and end to the clip
    /// length.
    /// </summary>
    private float trimStart = -1;
    private float trimEnd = -1;

    public event Action<PlaybackArea.ProgressChange> OnChangedWithMouse;

    public bool CurrentlyControlled => playbackAreaInputHandler.CurrentlyControlling;

    public float SegmentStartSongTime => segmentStartSongTime;
    public float SegmentEndSongTime => segmentEndSongTime;

    private float NormalizedSegmentStart => segmentStartSongTime / audioClip.length;
    private float NormalizedSegmentEnd => segmentEndSongTime / audioClip.length;

    private void Awake()
    {
        playbackAreaInputHandler.OnChangedWithMouse += (progressChange) =>
        {
            // Window-local progress becomes song-normalized progress: with a 100 s clip and a
            // 20–30 s window, 0.5 becomes 0.25.
            var transformedProgressChange = new PlaybackArea.ProgressChange(
                    MathUtility.Remap(0, 1, NormalizedSegmentStart, NormalizedSegmentEnd, progressChange.NewValue),
                    MathUtility.Remap(0, 1, NormalizedSegmentStart, NormalizedSegmentEnd, progressChange.OldValue));
            Debug.Log($"Transformed: {transformedProgressChange.NewValue}");
            OnChangedWithMouse?.Invoke(transformedProgressChange);
        };
        // The serialized outline colour is kept as the full-strength colour that LateUpdate fades
        // from.
        rhythmIndicatorOutlineColor = rhythmIndicatorOutline.color;
    }

    private void LateUpdate()
    {
        if (audioClip != null)
        {
            float songTime = songProgress * audioClip.length;
            float beatPeriod = 1 / (bpm / 60);
            // The beat phase is shifted so it is 0 at the beat offset. At 120 bpm, 10.2 s gives
            // phase 0.4, and with offset 0.25, (0.4 + 0.75) % 1 = 0.15, so the outline is 15% of
            // the way to transparent.
            float normalizedBeatTime = (songTime % beatPeriod) / beatPeriod;
            normalizedBeatTime = (normalizedBeatTime + (1 - normalizedBeatOffset)) % 1;
            rhythmIndicatorOutline.color = Color.Lerp(rhythmIndicatorOutlineColor, rhythmIndicatorOutlineColor.WithA(0), normalizedBeatTime);
        }
    }

    public void SetClip(AudioClip clip, float[] audioData, float bpm, float normalizedBeatOffset, float segmentStartSongTime, float segmentEndSongTime, WaveformDataManager waveformDataManager = null)
    {
        // The clip is assigned before correction because CorrectStartEndRange uses its length as
        // the upper bound when no trim end is set.
        this.audioClip = clip;
        this.bpm = bpm;
        this.normalizedBeatOffset = normalizedBeatOffset;
        (segmentStartSongTime, segmentEndSongTime) = CorrectStartEndRange(segmentStartSongTime, segmentEndSongTime);
        // Resolution comes from integer division of the sample count, e.g. 441000 samples over 2
        // channels gives 220500 / 44 = 5011, then / 2 = 2505 bins.
        waveformImage.SetClip(clip, audioData, segmentStartSongTime / clip.length, segmentEndSongTime / clip.length, clip.samples / clip.channels / 44 / 2, waveformDataManager);
        SetViewRange(segmentStartSongTime, segmentEndSongTime);
    }

    public void Clear()
    {
        waveformImage.Clear();
    }

    public void SetTrimRange(float trimStart, float trimEnd)
    {
        this.trimStart = trimStart;
        this.trimEnd = trimEnd;
        (segmentStartSongTime, segmentEndSongTime) = CorrectStartEndRange(segmentStartSongTime, segmentEndSongTime);
        UpdateDisplay(bpm, normalizedBeatOffset, segmentStartSongTime, segmentEndSongTime);
    }

    public void SetViewRange(float segmentStartSongTime, float segmentEndSongTime)
    {
        (segmentStartSongTime, segmentEndSongTime) = CorrectStartEndRange(segmentStartSongTime, segmentEndSongTime);
        this.segmentStartSongTime = segmentStartSongTime;
        this.segmentEndSongTime = segmentEndSongTime;
        UpdateDisplay(bpm, normalizedBeatOffset, segmentStartSongTime, segmentEndSongTime);
    }

    private void UpdateDisplay(float bpm, float normalizedBeatOffset, float segmentStartSongTime, float segmentEndSongTime)
    {
        if (audioClip == null)
        {
            return;
        }
        waveformImage.SetRange(segmentStartSongTime / audioClip.length, segmentEndSongTime / audioClip.length);
        waveformBeatMarkers.SetMarkers(bpm, normalizedBeatOffset, segmentStartSongTime, segmentEndSongTime);
        // Song progress is mapped into the window, the reverse of the mouse mapping in Awake.
        playbackArea.SetTimeIndicator(MathUtility.Remap(NormalizedSegmentStart, NormalizedSegmentEnd, 0, 1, songProgress), false);
    }

    public void SetBpm(float bpm)
    {
        this.bpm = bpm;
        UpdateDisplay(bpm, normalizedBeatOffset, segmentStartSongTime, segmentEndSongTime);
    }

    public void SetNormalizedBeatOffset(float normalizedBeatOffset)
    {
        this.normalizedBeatOffset = normalizedBeatOffset;
        UpdateDisplay(bpm, normalizedBeatOffset, segmentStartSongTime, segmentEndSongTime);
    }

    public void SetSongProgress(float songProgress)
    {
        this.songProgress = songProgress;
        UpdateDisplay(bpm, normalizedBeatOffset, segmentStartSongTime, segmentEndSongTime);
    }

    public float GetProgress()
    {
        // Returned as the playback area reports it, without the window-to-song remapping that
        // mouse events get.
        return playbackArea.Progress;
    }

    private (float segmentStartSongTime, float segmentEndSongTime) CorrectStartEndRange(float segmentStartSongTime, float segmentEndSongTime)
    {
        // The window keeps its length and slides inside [clampStart, clampEnd] where it fits; if
        // it is longer, it is cut at both bounds. With a 60 s clip and no trims, 55–65 s becomes
        // 50–60 s; with trims 10–20, 5–30 s becomes 10–20 s.
        float segmentLength = segmentEndSongTime - segmentStartSongTime;
        float clampStart = trimStart < 0 ? 0 : trimStart;
        float clampEnd = trimEnd < 0 ? (audioClip == null ? float.MaxValue : audioClip.length) : trimEnd;
        if (segmentStartSongTime < clampStart)
        {
            segmentStartSongTime = Mathf.Clamp(segmentStartSongTime, clampStart, clampEnd);
            segmentEndSongTime = Mathf.Clamp(segmentStartSongTime + segmentLength, segmentStartSongTime, clampEnd);
        }
        if (segmentEndSongTime > clampEnd)
        {
            segmentEndSongTime = Mathf.Clamp(segmentEndSongTime, clampStart, clampEnd);
            segmentStartSongTime = Mathf.Clamp(segmentEndSongTime - segmentLength, clampStart, segmentEndSongTime);
        }
        return (segmentStartSongTime, segmentEndSongTime);
    }
}
