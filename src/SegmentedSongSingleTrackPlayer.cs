/*
 * Plays a segmented song as a chain of bars on a Track: an optional intro bar, then bars whose
 * segments come from an override, from strict order, or from music-mode intensity minus forbidden
 * transitions. Each bar gets a BarExtraData entry whose start beat and beat count come from the
 * running scheduledBeats total. When a bar finishes, its entry is dropped and another bar is
 * queued, raising OnMiddleBarScheduled. Initialize must run before StartSong. The main player
 * plays the bars and a second player plays the outro, and both volumes are recomputed every frame
 * from volumeScale and the outro crossfade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Utility;

public class SegmentedSongSingleTrackPlayer : MonoBehaviour
{
    private SegmentedSong song;
    private SegmentsPlayer mainSegmentsPlayer;
    private SegmentsPlayer outroSegmentPlayer;
    private SegmentsPlayer[] allSegmentsPlayers;
    private MusicMode musicMode;
    private Func<SegmentedSong.Segment, SegmentedSong.Segment> pickNextSegmentOverride;
    private SegmentedSongPlayMode playMode;
    private Track.Bar introBar;
    /// <summary>
    /// Running total of beats in the bars added minus those removed; each new bar's StartBeat is
    /// this total just before the bar is added.
    /// </summary>
    private int scheduledBeats;

    /// <summary>
    /// Set when an outro is scheduled. ApplyVolumes crossfades from this time, and further
    /// ScheduleOutro calls are ignored until StartSong clears it.
    /// </summary>
    private double? outroStartTime;

    private Track track = new Track();

    private Dictionary<Track.Bar, BarExtraData> mapBarToBarData = new Dictionary<Track.Bar, BarExtraData>();

    private Tween pitchTween;
    private Tween fadeTween;
    private TweenTracker volumeTweensTracker = new TweenTracker();
    private float volumeScale = 1f;

    private bool initialized;
    /// <summary>
    /// True between PitchOut and ResetPitch; Pause and Unpause are skipped during that time.
    /// </summary>
    private bool pitchChanging;

    public int ScheduledBeats => scheduledBeats;
    public SegmentedSong CurrentSong => song;
    public bool OutroScheduled => outroStartTime.HasValue;
    public IReadOnlyDictionary<Track.Bar, BarExtraData> MapBarToBarData => mapBarToBarData;
    public IReadOnlyList<Track.Bar> TrackBars => track.Bars;
    public AudioSource CurrentAudioSource => mainSegmentsPlayer?.CurrentAudioSource;

    public event Action<Track.Bar> OnMiddleBarScheduled;

    /// <summary>
    /// Repeat calls do nothing, so the bar-finished handler is subscribed only once and both
    /// players keep sharing one pool.
    /// </summary>
    public void Initialize(AudioSourcesPool audioSourcesPool)
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        mainSegmentsPlayer = new SegmentsPlayer(audioSourcesPool);
        outroSegmentPlayer = new SegmentsPlayer(audioSourcesPool);
        allSegmentsPlayers = new SegmentsPlayer[] { mainSegmentsPlayer, outroSegmentPlayer };

        track.OnBarFinished += SegmentsPlayer_OnBarFinished;
    }

    public class BarExtraData
    {
        public int BeatsLength { get; }
        public SegmentedSong.Segment AssignedSegment { get; private set; }
        public AudioClip AssignedClip => AssignedSegment?.AudioClip;
        public int StartBeat { get; }

        public BarExtraData(int beatsLength, int startBeat)
        {
            BeatsLength = beatsLength;
            StartBeat = startBeat;
        }

        public void SetAssignedSegment(SegmentedSong.Segment segment)
        {
            AssignedSegment = segment;
        }
    }

    /// <summary>
    /// Volumes are reapplied every frame, so fade tweens that change volumeScale and the outro
    /// crossfade reach the audio.
    /// </summary>
    private void Update()
    {
        track.Update();
        ApplyVolumes();
    }

    /// <summary>
    /// Drops the finished bar's data, then queues another bar from the end time of the current last
    /// bar.
    /// </summary>
    private void SegmentsPlayer_OnBarFinished(Track.Bar bar)
    {
        mapBarToBarData.Remove(bar);
        ScheduleMidbar(track.Bars.Last().EndTime);
    }

    public void StartSong(SegmentedSong song, double dspTime, float fadeTime = 1f, Func<SegmentedSong.Segment, SegmentedSong.Segment> pickNextSegmentOverride = null, bool startWithIntro = true, bool muted = false)
    {
        this.song = song;
        this.pickNextSegmentOverride = pickNextSegmentOverride;
        this.playMode = song.PlayMode;
        outroStartTime = null;
        pitchChanging = false;

        // When muted, volumeScale keeps its previous value; if there is also no intro it is set to
        // 0 with no fade-in, so the song starts silent.
        if (!muted)
        {
            volumeScale = 1f;
        }

        if (fadeTween.IsActive())
        {
            fadeTween.Kill();
        }

        scheduledBeats = 0;

        if (pitchTween.IsActive())
        {
            pitchTween.Kill();
        }

        mainSegmentsPlayer.AssignTrack(track);
        mainSegmentsPlayer.SetPitch(1f);

        outroSegmentPlayer.ClearTrack();
        outroSegmentPlayer.SetPitch(1f);

        track.Clear();

        mapBarToBarData.Clear();

        bool introScheduled = false;

        // With an intro, playback starts at the current volumeScale from dspTime; without one,
        // volume starts at 0 and fades in over fadeTime.
        if (startWithIntro && ScheduleIntroBarIfPresent(dspTime))
        {
            introScheduled = true;
        }

        if (!introScheduled)
        {
            volumeScale = 0f;

            if (!muted)
            {
                FadeIn(fadeTime);
            }
        }

        // Without an intro, the first call adds bar A at dspTime and the second adds B at A's end.
        // With an intro, the first adds A after the intro; the second finds two bars, removes A
        // and picks a new bar at A's start, with the intro as the previous segment.
        ScheduleMidbar(track.Bars.LastOrDefault()?.EndTime ?? dspTime);
        ScheduleMidbar(track.Bars.Last().EndTime);

        ApplyVolumes();
    }

    public void Stop()
    {
        track.Clear();

        foreach (var player in allSegmentsPlayers)
        {
            player.Stop();
        }
    }

    public void Pause(double currentDspTime)
    {
        if (pitchChanging)
        {
            return;
        }

        track.Pause(currentDspTime);

        foreach (var player in allSegmentsPlayers)
        {
            player.Pause(currentDspTime);
        }
    }

    public void Unpause(double currentDspTime)
    {
        if (pitchChanging)
        {
            return;
        }

        track.Unpause(currentDspTime);

        foreach (var player in allSegmentsPlayers)
        {
            player.Unpause(currentDspTime);
        }
    }

    public void ResetPitch(double currentDspTime)
    {
        // Runs even without a prior PitchOut, forcing pitch 1 and unpausing the track; only the
        // main player restores its saved state.
        pitchChanging = false;

        if (pitchTween.IsActive())
        {
            pitchTween.Kill();
        }

        foreach (var player in allSegmentsPlayers)
        {
            player.SetPitch(1f);
        }

        track.Unpause(currentDspTime);
        mainSegmentsPlayer.LoadState(currentDspTime);
    }

    public void PitchOut(double currentDspTime)
    {
        // The track is paused and each player's state is saved before the pitch tween starts, so
        // ResetPitch can unpause and restore from that point.
        pitchChanging = true;

        track.Pause(currentDspTime);

        foreach (var player in allSegmentsPlayers)
        {
            player.SaveState(currentDspTime);
        }

        if (pitchTween.IsActive())
        {
            pitchTween.Kill();
        }

        var pitch = 1f;

        // Slides pitch from 1 to 0 over 1 s with InSine on both players; SetUpdate(true) makes the
        // tween ignore Time.timeScale.
        pitchTween = DOTween.To(() => pitch, (newVal) =>
        {
            pitch = newVal;

            foreach (var player in allSegmentsPlayers)
            {
                player.SetPitch(pitch);
            }
        }, 0, 1).SetEase(Ease.InSine).SetUpdate(true);
    }

    public void FadeOut(float fadeDuration, float fadeStartDelay)
    {
        if (fadeTween.IsActive())
        {
            fadeTween.Kill();
        }

        // Waits fadeStartDelay, then eases volumeScale to 0 over fadeDuration. Killing any running
        // fade first leaves a single tween driving volumeScale.
        var sequence = DOTween.Sequence().SetUpdate(true);
        sequence.AppendInterval(fadeStartDelay);
        sequence.Append(DOTween.To(() => volumeScale, (newVal) => volumeScale = newVal, 0, fadeDuration).SetEase(Ease.InSine).SetUpdate(true));
        sequence.Play();

        fadeTween = sequence;
    }

    public void FadeIn(float fadeTime = 1f)
    {
        if (fadeTween.IsActive())
        {
            fadeTween.Kill();
        }

        fadeTween = DOTween.To(() => volumeScale, (newVal) => volumeScale = newVal, 1, fadeTime).SetEase(Ease.InSine).SetUpdate(true);
    }

    public void SetMusicMode(MusicMode musicMode)
    {
        if (musicMode == this.musicMode)
        {
            return;
        }

        this.musicMode = musicMode;

        // Only re-picks the next bar when it starts more than 0.5 s after the frame's start, so
        // audio about to play is not swapped; the current bar keeps playing.
        if (track.Bars.Count > 1 && track.Bars[1].StartTime - SmoothDSP.ValueOnFrameStart > 0.5f)
        {
            var songTrack = track.Bars[1];
            var earlierSongTrack = track.Bars[0];
            var earlierSegment = earlierSongTrack != null && mapBarToBarData.ContainsKey(earlierSongTrack) ? mapBarToBarData[earlierSongTrack].AssignedSegment : null;
            var newSegment = PickAppropriateSegment(earlierSegment);
            SetSegment(songTrack, newSegment);
        }
    }

    public void ClearPickNextSegmentOverride(Func<SegmentedSong.Segment, SegmentedSong.Segment> pickNextSongSegmentOverride)
    {
        // Clears only when given null or the override currently in use, so a caller can remove its
        // own override without removing another's.
        if (pickNextSongSegmentOverride != null && pickNextSegmentOverride != pickNextSongSegmentOverride)
        {
            return;
        }

        pickNextSegmentOverride = null;
    }

    private bool ScheduleIntroBarIfPresent(double dspTime)
    {
        if (song.Intro != null)
        {
            introBar = new Track.Bar(dspTime, CalculateCorrectedBarLength(song.Intro.AudioClip.length));
            AddBar(introBar);
            SetSegment(introBar, song.Intro);
            return true;
        }

        return false;
    }

    /// <summary>
    /// With fewer than two bars, appends a bar at dspTime chosen after the last bar's segment.
    /// Otherwise replaces Bars[1] with a newly picked bar at the same start, using Bars[0]'s
    /// segment as the previous one, so dspTime is unused there.
    /// </summary>
    private void ScheduleMidbar(double dspTime)
    {
        Track.Bar lastBar;
        SegmentedSong.Segment segment;

        if (track.Bars.Count < 2)
        {
            var earlierSongTrack = track.Bars.LastOrDefault();
            var earlierSegment = earlierSongTrack != null && mapBarToBarData.ContainsKey(earlierSongTrack) ? mapBarToBarData[earlierSongTrack].AssignedSegment : null;
            segment = PickAppropriateSegment(earlierSegment);

            var newTrack = new Track.Bar(dspTime, CalculateCorrectedBarLength(segment.AudioClip.length));
            AddBar(newTrack);
            lastBar = newTrack;
            SetSegment(newTrack, segment);
        }
        else
        {
            var track = this.track.Bars[0];
            var earlierSegment = track != null && mapBarToBarData.ContainsKey(track) ? mapBarToBarData[track].AssignedSegment : null;
            var nextTrack = this.track.Bars[1];
            // Removing first subtracts its beats from scheduledBeats, so when Bars[1] was the last
            // bar, the replacement gets the same StartBeat.
            RemoveBar(nextTrack);

            segment = PickAppropriateSegment(earlierSegment);

            var newTrack = new Track.Bar(nextTrack.StartTime, CalculateCorrectedBarLength(segment.AudioClip.length));
            AddBar(newTrack);
            lastBar = newTrack;
            SetSegment(newTrack, segment);
        }

        OnMiddleBarScheduled?.Invoke(lastBar);
    }

    private float CalculateCorrectedBarLength(float length)
    {
        // Rounds a clip length to whole beats: at 120 BPM a 4.1 s clip is 8.2 beats, which rounds
        // to 8 and gives 4.0 s.
        return (float)(Mathf.RoundToInt(length / 60 * song.BPM) / (double)song.BPM * 60);
    }

    private void SetSegment(Track.Bar trackBar, SegmentedSong.Segment segment)
    {
        // The bar must already have data from AddBar. Audio already scheduled for the bar is
        // cancelled before the new clip is scheduled.
        mapBarToBarData[trackBar].SetAssignedSegment(segment);
        mainSegmentsPlayer.CancelSegment(trackBar);

        mainSegmentsPlayer.ScheduleSegment(trackBar, segment.AudioClip);
    }

    private SegmentedSong.Segment PickAppropriateSegment(SegmentedSong.Segment previousSegment)
    {
        if (pickNextSegmentOverride != null)
        {
            return pickNextSegmentOverride(previousSegment);
        }

        return PickDefaultAppropriateSegment(previousSegment);
    }

    private SegmentedSong.Segment PickDefaultAppropriateSegment(SegmentedSong.Segment previousSegment)
    {
        if (playMode == SegmentedSongPlayMode.ForceOrdered)
        {
            // ForceOrdered steps through Segments in list order, wrapping to the start after the
            // last one.
            return CollectionsUtility.GetNextItemLooped(song.Segments, previousSegment);
        }

        var byIntensity = song.Segments.GroupBy(x => x.Intensity).OrderBy(x => x.Key);
        SegmentedSong.Segment nextSegment = null;

        if (this.musicMode == MusicMode.Idle)
        {
            nextSegment = PickRandomSongSegmentFromList(previousSegment, song.Segments.Where(x => x.Intensity == MusicIntensity.Low).ToArray());
        }
        else if (this.musicMode == MusicMode.LightCombat)
        {
            nextSegment = PickRandomSongSegmentFromList(previousSegment, song.Segments.Where(x => x.Intensity == MusicIntensity.Low || x.Intensity == MusicIntensity.Medium).ToArray());
        }
        else if (this.musicMode == MusicMode.IntensiveCombat)
        {
            nextSegment = PickRandomSongSegmentFromList(previousSegment, song.Segments.Where(x => x.Intensity == MusicIntensity.Medium || x.Intensity == MusicIntensity.High).ToArray());
        }
        else
        {
            throw new NotImplementedException();
        }

        // When the mode's pool is empty or fully forbidden, a random segment from the lowest
        // intensity group is used, without checking forbidden transitions.
        if (nextSegment == null)
        {
            nextSegment = byIntensity.First().RandomElement();
        }

        return nextSegment;
    }

    private SegmentedSong.Segment PickRandomSongSegmentFromList(SegmentedSong.Segment previousSegment, IReadOnlyList<SegmentedSong.Segment> segments)
    {
        if (segments.Count > 0)
        {
            // Forbidden transitions from the previous segment are removed first. A single survivor
            // is returned even if it repeats the previous segment; otherwise the previous segment
            // is excluded before the random pick.
            var allowedSegments = segments.Except(song.GetForbiddenTransitionsFrom(previousSegment)).ToList();

            if (allowedSegments.Count == 0)
            {
                return null;
            }
            else if (allowedSegments.Count == 1)
            {
                return allowedSegments.First();
            }

            return allowedSegments.Except(previousSegment).RandomElement();
        }
        else
        {
            return null;
        }
    }

    public void ScheduleOutro(double dspTime)
    {
        if (song == null || outroStartTime.HasValue)
        {
            return;
        }

        if (song.Outro != null)
        {
            var songTrack = new Track.Bar(dspTime, CalculateCorrectedBarLength(song.Outro.AudioClip.length));
            outroSegmentPlayer.ScheduleSegment(songTrack, song.Outro.AudioClip);
        }

        outroStartTime = dspTime;

        ApplyVolumes();
    }

    private void ApplyVolumes()
    {
        var currentDspTime = SmoothDSP.CalculateCurrentDSPTime();

        // With an outro, over 0.3 s the main player drops from half of volumeScale to silence
        // while the outro rises from 0.625 to full; halfway through, main is at 0.25 and the outro
        // at 0.8125. Without an outro, the main player fades from full to silence over 4 s.
        if (outroStartTime != null && currentDspTime >= outroStartTime)
        {
            if (song.Outro != null)
            {
                var progress = Mathf.InverseLerp((float)outroStartTime.Value, (float)outroStartTime.Value + 0.3f, (float)currentDspTime);
                var inverseProgress = 0.5f - progress * 0.5f;

                mainSegmentsPlayer.SetVolume(volumeScale * inverseProgress);
                outroSegmentPlayer.SetVolume(volumeScale * (1 - inverseProgress * 0.75f));
            }
            else
            {
                var progress = 1 - Mathf.InverseLerp((float)outroStartTime.Value, (float)outroStartTime.Value + 4, (float)currentDspTime);
                mainSegmentsPlayer.SetVolume(volumeScale * progress);
            }
        } else
        {
            mainSegmentsPlayer.SetVolume(volumeScale);
        }
    }

    private int AddBar(Track.Bar bar)
    {
        track.AddBar(bar);
        // The start beat is read before the count grows, so each bar begins where the previous
        // total ended.
        var startBeat = scheduledBeats;
        var beatsLength = IncreaseScheduledBeatsCount(bar);
        mapBarToBarData[bar] = new BarExtraData(beatsLength, startBeat);

        return beatsLength;
    }

    private void RemoveBar(Track.Bar bar)
    {
        mainSegmentsPlayer.CancelSegment(bar);
        track.RemoveBar(bar);
        mapBarToBarData.Remove(bar);
        DecreaseScheduledBeatsCount(bar);
    }

    private int IncreaseScheduledBeatsCount(Track.Bar bar)
    {
        // Bar lengths are already rounded to whole beats, so this gives an exact count: 4.0 s at
        // 120 BPM is 4.0 / 0.5 = 8 beats.
        var beatsLength = Mathf.RoundToInt(bar.Duration / (60f / song.BPM));
        scheduledBeats += beatsLength;

        return beatsLength;
    }

    private int DecreaseScheduledBeatsCount(Track.Bar bar)
    {
        // Uses the same formula as the increase, so removing a bar takes back exactly the beats
        // that adding it counted.
        var beatsLength = Mathf.RoundToInt(bar.Duration / (60f / song.BPM));
        scheduledBeats -= beatsLength;

        return beatsLength;
    }
}
