/*
 * Fronts a single-track segmented player for gameplay code. It passes start, stop, pause, pitch,
 * fade, music-mode and outro calls to a child SegmentedSongSingleTrackPlayer and pauses or resumes
 * the RythmContext in step with it. Awake creates or reuses that child and subscribes to its
 * bar-scheduled event, so each newly queued bar fills beatToActionMap with enemy actions from the
 * clip-to-actions mapping. GetActionForBeat answers from that map unless a custom mapper is set.
 * After a pitch-out, Pause and Unpause do nothing until ResetPitch runs.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class SegmentedSongPlayer : MonoBehaviour
{
    [SerializeField]
    private AudioSource audioSourceTemplate;
    [SerializeField]
    private DG.Tweening.Ease fadeOutEase = Ease.Linear;
    [SerializeField]
    private DG.Tweening.Ease fadeInEase = Ease.OutQuart;
    [SerializeField]
    private float crossFadeDuration = 1.5f;
    [SerializeField]
    private RythmContext rhythmContext;

    private SegmentedSong song;
    [SerializeField, HideInInspector]
    private SegmentedSongSingleTrackPlayer mainTrackPlayer;

    public int ScheduledBeats => mainTrackPlayer.ScheduledBeats;
    public SegmentedSong CurrentSong => song;
    public bool OutroScheduled => mainTrackPlayer.OutroScheduled;
    public AudioSource CurrentAudioSource => mainTrackPlayer.CurrentAudioSource;

    /// <summary>
    /// Maps an absolute beat index to an enemy action and is filled one bar at a time by
    /// MapActionsForBar. Each StartSong clears it, and beats of bars whose clip has no mapping hold
    /// null.
    /// </summary>
    private Dictionary<int, EnemySequencesSystem.EnemyActionDefinition> beatToActionMap = new Dictionary<int, EnemySequencesSystem.EnemyActionDefinition>();
    private Dictionary<AudioClip, EnemySequencesSystem.EnemyActionDefinition[]> clipsEnemyActionsMappings = new Dictionary<AudioClip, EnemySequencesSystem.EnemyActionDefinition[]>();

    private ICustomActionsMapper customActionsMapper;

    /// <summary>
    /// Set by PitchOut and cleared by ResetPitch or StartSong; while it is set, Pause and Unpause
    /// return early, so the rhythm context stays paused for the whole pitch-out.
    /// </summary>
    private bool pitchChanging;

    public class SongStartConfig
    {
        public FadeConfig FadeConfig { get; set; }
        public double? StartDspTime { get; set; }
        public Func<SegmentedSong.Segment, SegmentedSong.Segment> PickNextSegmentOverride { get; set; }
        public bool? StartWithIntro { get; set; }
        public bool? Muted { get; set; }
    }

    public class FadeConfig
    {
        public bool? Enabled { get; set; }
        public float? Duration { get; set; }
    }

    public interface ICustomActionsMapper
    {
        EnemySequencesSystem.EnemyActionDefinition GetActionForBeat(int beat);
    }

    /// <summary>
    /// A custom mapper, when set, replaces the map entirely; otherwise an unmapped beat, or a beat
    /// whose clip had no actions, gives null.
    /// </summary>
    public EnemySequencesSystem.EnemyActionDefinition GetActionForBeat(int beat)
    {
        if (customActionsMapper == null)
        {
            if (!beatToActionMap.ContainsKey(beat))
            {
                return null;
            }

            return beatToActionMap[beat];
        } else
        {
            return customActionsMapper.GetActionForBeat(beat);
        }
    }

    private void Awake()
    {
        if (mainTrackPlayer == null)
        {
            mainTrackPlayer = new GameObject("Main track player").AddComponent<SegmentedSongSingleTrackPlayer>();
        }
        mainTrackPlayer.transform.parent = transform;
        mainTrackPlayer.Initialize(new AudioSourcesPool(audioSourceTemplate));
        // Fires for every bar the child schedules, including the first bars queued inside its
        // StartSong, so actions are mapped as soon as bars are queued.
        mainTrackPlayer.OnMiddleBarScheduled += (bar) =>
        {
            MapActionsForBar(bar);
        };
    }

    public void StartSong(SegmentedSong song, RythmContext rhythmContext, SongStartConfig songStartConfig = null, ICustomActionsMapper customActionsMapper = null)
    {
        var fade = songStartConfig?.FadeConfig?.Enabled ?? true;
        // The conditional binds looser than ??, so with fading on the duration defaults to 1 s;
        // with Enabled false the time is 0 whatever Duration holds.
        var fadeTime = fade ? songStartConfig?.FadeConfig?.Duration ?? 1f : 0;
        var currentDspTime = SmoothDSP.CalculateCurrentDSPTime();
        var startDspTime = songStartConfig?.StartDspTime ?? currentDspTime;
        var pickNextSegmentOverride = songStartConfig?.PickNextSegmentOverride;
        var startWithIntro = songStartConfig?.StartWithIntro ?? true;
        var muted = songStartConfig?.Muted ?? false;

        Debug.Log($"Start song: {song.name}, BPM: {song.BPM}");

        this.song = song;
        this.rhythmContext = rhythmContext;
        this.customActionsMapper = customActionsMapper;
        this.pitchChanging = false;

        rhythmContext.Unpause(currentDspTime, true);

        // Cleared before the child starts, because the child's StartSong queues its first bars and
        // raises OnMiddleBarScheduled, which refills this map with the new song's beats.
        beatToActionMap.Clear();

        mainTrackPlayer.StartSong(song, startDspTime, fadeTime, pickNextSegmentOverride, startWithIntro, muted);
        rhythmContext.NotifySongStarted(song.BPM, song.BeatOffset, startDspTime);
    }

    public void ClearPickNextSegmentOverride(Func<SegmentedSong.Segment, SegmentedSong.Segment> pickNextSongSegment)
    {
        mainTrackPlayer.ClearPickNextSegmentOverride(pickNextSongSegment);
    }

    public void Stop()
    {
        mainTrackPlayer.Stop();
    }

    public void Pause(double currentDspTime)
    {
        if (pitchChanging)
        {
            return;
        }

        if (rhythmContext != null)
        {
            rhythmContext.Pause(currentDspTime);
        }

        mainTrackPlayer.Pause(currentDspTime);
    }

    public void Unpause(double currentDspTime)
    {
        if (pitchChanging)
        {
            return;
        }

        if (rhythmContext != null)
        {
            rhythmContext.Unpause(currentDspTime, false);
        }

        mainTrackPlayer.Unpause(currentDspTime);
    }

    public void UnbindRhythmContext()
    {
        this.rhythmContext = null;
    }

    /// <summary>
    /// Only acts after a PitchOut: it unpauses the context that PitchOut paused and has the child
    /// restore pitch and playback.
    /// </summary>
    public void ResetPitch(double currentDspTime)
    {
        if (!pitchChanging)
        {
            return;
        }

        pitchChanging = false;

        if (rhythmContext != null)
        {
            rhythmContext.Unpause(currentDspTime, true);
        }

        mainTrackPlayer.ResetPitch(currentDspTime);
    }

    public void PitchOut(double currentDspTime)
    {
        if (pitchChanging)
        {
            return;
        }

        pitchChanging = true;

        if (rhythmContext != null)
        {
            rhythmContext.Pause(currentDspTime);
        }

        mainTrackPlayer.PitchOut(currentDspTime);
    }

    public void FadeOut(float fadeDuration, float fadeStartDelay)
    {
        mainTrackPlayer.FadeOut(fadeDuration, fadeStartDelay);
    }

    public void FadeIn()
    {
        mainTrackPlayer.FadeIn();
    }

    public void SetMusicMode(MusicMode musicMode)
    {
        mainTrackPlayer.SetMusicMode(musicMode);
    }

    public void SetActionsMappings(Dictionary<AudioClip, EnemySequencesSystem.EnemyActionDefinition[]> clipActionMapping)
    {
        // A copy is stored, so later edits to the caller's dictionary do not change the mapping;
        // every bar already queued is then remapped.
        this.clipsEnemyActionsMappings = new Dictionary<AudioClip, EnemySequencesSystem.EnemyActionDefinition[]>(clipActionMapping);
        RemapEnemyActions();
    }

    public void SetCustomActionsMapper(ICustomActionsMapper customActionsMapper)
    {
        this.customActionsMapper = customActionsMapper;
    }

    /// <summary>
    /// Needs a bound rhythm context. If the next beat is under 0.05 s away, the beat after it is
    /// used so the audio can still be scheduled: with now at 10.00 and the next beat at 10.03, the
    /// following beat is chosen. Returns the chosen DSP time.
    /// </summary>
    public double ScheduleOutro()
    {
        var nextBeat = rhythmContext.BeatSystem.GetNextBeat();
        double beatDspTime = rhythmContext.BeatSystem.GetBeatDSPTime(nextBeat);

        if (beatDspTime - SmoothDSP.CalculateCurrentDSPTime() < 0.05f)
        {
            nextBeat += 1;
            beatDspTime = rhythmContext.BeatSystem.GetBeatDSPTime(nextBeat);
        }

        ScheduleOutro(beatDspTime);

        return beatDspTime;
    }

    public void ScheduleOutro(double dspTime)
    {
        mainTrackPlayer.ScheduleOutro(dspTime);
    }

    /// <summary>
    /// Gives each beat of one bar an action, from StartBeat to StartBeat + BeatsLength - 1, so a
    /// bar starting at beat 16 with 8 beats fills beats 16 to 23. A mapped clip's array needs at
    /// least BeatsLength entries. A bar with no clip leaves its beats as they were.
    /// </summary>
    private void MapActionsForBar(Track.Bar bar)
    {
        var barData = mainTrackPlayer.MapBarToBarData[bar];
        var clip = barData.AssignedClip;

        if (clip == null)
        {
            return;
        }

        var beatsLength = barData.BeatsLength;
        var baseBeat = barData.StartBeat;

        for (var i = 0; i < beatsLength; i++)
        {
            var enemyAction = clipsEnemyActionsMappings.ContainsKey(clip) ? clipsEnemyActionsMappings[clip][i] : null;
            var beat = baseBeat + i;
            beatToActionMap[beat] = enemyAction;
        }
    }

    /// <summary>
    /// Looks up every bar still on the track; each has bar data, because the child adds and removes
    /// bars and their data together.
    /// </summary>
    private void RemapEnemyActions()
    {
        foreach (var bar in mainTrackPlayer.TrackBars)
        {
            MapActionsForBar(bar);
        }
    }
}
