/*
 * Keeps a beat clock locked to the smoothed audio DSP clock. Each Update turns the seconds elapsed
 * since `dspTimeStart` into a beat index, moves `currentBeat` forward, and raises `OnBeat`.
 * `NotifyNewSongStarted` must set the start time before beats are counted. Pause and Unpause move
 * the start time so that time spent paused does not count as song time. The query methods turn
 * beat indices into song-relative seconds or DSP times from `bpm` and the wrapped offset, and the
 * static helpers convert offsets and snap clip lengths to whole beats.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// BeatSystem
/// </summary>
[DefaultExecutionOrder(-10)]
public class BeatSystem : MonoBehaviour, IBeatEvent
{
    [SerializeField]
    private float bpm = 120;
    [SerializeField]
    private float beatOffset;
    /// <summary>
    /// Starts at -1 so that reaching beat 0 counts as an advance and raises OnBeat.
    /// </summary>
    private int currentBeat = -1;
    private bool skipNextBeat;
    private double dspTimeStart;
    private bool paused;
    private double dspTimePause;

    public System.Action OnBeat { get; set; }
    /// <summary>
    /// Repeat wraps the offset into [0, SecondsPerBeat). For example, at 120 bpm with a 0.7 s
    /// offset it becomes 0.2 s.
    /// </summary>
    private float BeatOffset => Mathf.Repeat(this.beatOffset, SecondsPerBeat);
    /// <summary>
    /// At 120 bpm this is 0.5 seconds.
    /// </summary>
    public float SecondsPerBeat => 60f / bpm;
    public int CurrentBeat => currentBeat;
    public bool Paused => paused;

    private void Update()
    {
        UpdateCurrentBeat();

    }

    public void NotifyNewSongStarted(double dspTime) {
        paused = false;

        currentBeat = -1;
        dspTimeStart = dspTime;
    }

    private void UpdateCurrentBeat()
    {
        if (paused)
            return;

        // Song-relative seconds, measured from the DSP time the song started, or from that time as
        // shifted by Unpause.
        float currentTime = (float)(SmoothDSP.CalculateCurrentDSPTime() - dspTimeStart);

        // The counter moves at most one beat per frame, so if a long frame crosses several beat
        // boundaries it catches up over the following frames, raising one OnBeat each frame.
        if (GetBeat(currentTime) > this.currentBeat)
        {
            this.currentBeat++;

            // A skipped beat still advances currentBeat; only the callback is suppressed, and the
            // flag is used up by this one advance.
            if (skipNextBeat)
            {
                skipNextBeat = false;
                return;
            }

            OnBeat?.Invoke();
        }
    }

    public int GetBeat(float time) {
        // With offset 0.2 and 0.5 s per beat, a time of 1.3 gives floor(2.2) = 2. Times before the
        // offset give negative beats.
        return Mathf.FloorToInt((time - BeatOffset) / SecondsPerBeat);
    }

    [NaughtyAttributes.Button("Pause", enabledMode: NaughtyAttributes.EButtonEnableMode.Playmode)]
    public void Pause(double currentDspTime) {
        // A repeated Pause is ignored, so the first pause time is the one kept.
        if (paused) {
            return;
        }
        dspTimePause = currentDspTime;
        paused = true;
    }

    [NaughtyAttributes.Button("Unpause", enabledMode: NaughtyAttributes.EButtonEnableMode.Playmode)]
    public (double time, double pauseLength) Unpause(double currentDspTime) {
        if (!paused) {
            // Returns (0, 0) when not paused.
            return default;
        }

        double passedTime = dspTimePause - dspTimeStart;
        double pauseLength = currentDspTime - dspTimePause;

        // Moving the start forward by the pause length hides the pause from song time. For
        // example, start 10, paused at 14 and resumed at 20 gives passed 4 and length 6, so the
        // new start is 16 and song time at 20 reads 4 again.
        dspTimeStart = currentDspTime - passedTime;
        paused = false;
        return (passedTime, pauseLength);
    }
    
    #region Api functions

    public int GetPreviousBeat() {
        return currentBeat;
    }

    public int GetNextBeat() {
        return currentBeat + 1;
    }

    public float GetBeatTime(int beat) {
        // This is the inverse of GetBeat: beat 2 at 0.5 s per beat with a 0.2 offset gives 1.2 s.
        return beat * SecondsPerBeat + BeatOffset;
    }

    public double GetBeatDSPTime(int beat)
    {
        // Uses the current start time, so beat DSP times computed after an Unpause fall later by
        // the pause length.
        var dspTimeStart = this.dspTimeStart;
        var time = GetBeatTime(beat);
        return dspTimeStart + time;
    }

    public double GetNextBeatDSPTime()
    {
        return GetBeatDSPTime(GetNextBeat());
    }

    public float GetTimeToBeat(int beat) {
        return GetBeatTime(beat) - GetTime();
    }
    
    public float GetTime() {
        return (float)(SmoothDSP.CalculateCurrentDSPTime() - dspTimeStart);
    }

    public float GetPreviousBeatTime() {
        return GetBeatTime(GetPreviousBeat());
    }

    public float GetNextBeatTime() {
        return GetBeatTime(GetNextBeat());
    }

    public float GetTimeToPreviousBeat() {
        return GetPreviousBeatTime() - GetTime();
    }

    public float GetTimeToNextBeat() {
        return GetNextBeatTime() - GetTime();
    }

    public int GetClosestBeat()
    {
        // On a tie, the previous beat wins.
        bool timeToNextBeatCloser = Mathf.Abs(GetTimeToNextBeat()) < Mathf.Abs(GetTimeToPreviousBeat());

        if (timeToNextBeatCloser)
            return GetNextBeat();
        else
            return GetPreviousBeat();
    }

    public void SetBPM(float newBpm) {
        this.bpm = newBpm;
    }

    public void SetOffset(float newOffset) { 
        this.beatOffset = newOffset;
    }

    /// <summary>
    /// The flag is read and cleared by the next beat advance in UpdateCurrentBeat.
    /// </summary>
    public void SkipNextBeat()
    {
        skipNextBeat = true;
    }

    #region Static

    /// <summary>
    /// Expresses an offset in seconds as a fraction of a beat. For example, 0.25 s at 120 bpm gives
    /// 0.25 / 0.5 = 0.5.
    /// </summary>
    public static float NormalizeBeatOffset(float offset, float bpm) {
        float beatInterval = 1.0f / (bpm / 60.0f);
        return offset / beatInterval;
    }

    public static float DenormalizeBeatOffset(float normalizedOffset, float bpm) {
        float beatInterval = 1.0f / (bpm / 60.0f);
        return normalizedOffset * beatInterval;
    }

    /// <summary>
    /// Snaps clipLength to a whole number of beats, unless it is already within 0.001 of a
    /// multiple, and never goes past maxClipLength. For example, a 1.3 s clip at 120 bpm has a
    /// remainder of 0.3, rounds to 3 beats (1.5 s), is over the max of 1.3, and so drops to 1.0 s.
    /// </summary>
    public static float BpmLimitedClipLength(float clipLength, float bpm, float maxClipLength) {
        // A negative max means the clip's own length is the limit.
        if (maxClipLength < 0)
            maxClipLength = clipLength;

        maxClipLength = Mathf.Max(clipLength, maxClipLength);

        float clampedHitEventClipLength = clipLength;
        double secondsPerBeat = 60f / bpm;
        // The remainder is checked near both 0 and a full beat, because floating-point modulo can
        // return almost a whole beat for exact multiples.
        float rest = (float)(clipLength % secondsPerBeat);

        if (!MibeNo.Utility.MathUtility.AreValuesSimilar(rest, 0, 0.001f) && !MibeNo.Utility.MathUtility.AreValuesSimilar(rest, (float)secondsPerBeat, 0.001f))
        {
            clampedHitEventClipLength = (float)(System.Math.Round(clipLength / secondsPerBeat) * secondsPerBeat);

            // Dropping one beat after rounding up past the max keeps the result on the beat grid;
            // the 0.002 tolerance lets a result that only just overshoots stand.
            if (clampedHitEventClipLength > maxClipLength && !MibeNo.Utility.MathUtility.AreValuesSimilar(clampedHitEventClipLength, maxClipLength, 0.002f))
                clampedHitEventClipLength -= (float)secondsPerBeat;
        }

        clampedHitEventClipLength = Mathf.Clamp(clampedHitEventClipLength, 0, maxClipLength);
        return clampedHitEventClipLength;
    }
    #endregion
    #endregion
}
