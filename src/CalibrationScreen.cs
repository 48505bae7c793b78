/*
 * Runs the latency calibration flow, and Init must be called first to wire the calibration room,
 * input hints and the three steps. Open shows the screen and starts a coroutine that passes
 * through the visual step, the audio step and a result step in that order. Each step is polled
 * until it reports a result, and the two measured offsets are negated, written into the main
 * rhythm context's latency settings and stored as the result. Close hides everything and hands the
 * stored result, or an uncalibrated zero result, to the callback given to Open.
 */
using System;
using System.Collections;
using UnityEngine.Localization;
using UnityEngine;
using Utility;
using MibeNo.UI.Animations;
using UI.CalibrationScreen;

public class CalibrationScreen : MonoBehaviour
{
    /// <summary>
    /// Outcome handed to the Open callback; its offsets are the values applied to the main
    /// context's latency settings.
    /// </summary>
    public class Result
    {
        public bool Calibrated { get; }
        public float MusicOffset { get; }
        public float VisualOffset { get; }
        
        public Result(bool calibrated, float audioOFfset, float visualIndicatorsOffset)
        {
            Calibrated = calibrated;
            MusicOffset = audioOFfset;
            VisualOffset = visualIndicatorsOffset;
        }
    }
    
    public class InputCallibrationResult
    {
        public bool Accepted { get; }
        public float MusicOffset { get; }
        public float VisualIndicatorsOffset { get; }
        
        public InputCallibrationResult(bool accepted, float musicDelay, float visualIndicatorsDelay)
        {
            Accepted = accepted;
            MusicOffset = musicDelay;
            VisualIndicatorsOffset = visualIndicatorsDelay;
        }
    }
    
    [SerializeField] private EntryAnimation entryAnimation;
    [SerializeField] private RythmContext mainRhythmContext;
    [Header("Calibration UI")]
    [SerializeField] private HintsPanelController hintsPanelController;
    [SerializeField] private RhythmCalibrationRoom rhythmCalibrationRoom;
    [SerializeField] private FloatingButton nextBtn;
    [Space]
    [SerializeField] private VideoInputCalibrationStep videoInputCalibrationStep;
    [SerializeField] private AudioInputCalibrationStep audioInputCalibrationStep;
    [SerializeField] private CalibrationResultStep calibrationResultStep;
    [SerializeField] private LocalizedString exitCalibrationLString;

    private bool shown;
    private Result result;
    private Action<Result> onClosed;

    public Action OnExitRequested { get; set; }

    private Coroutine calibrationSequenceCoroutine;

    private InputHint exitHint;

    public void Init(RythmContext mainRhythmContext)
    {
        this.mainRhythmContext = mainRhythmContext;
        // The room is taken from the game manager on every Init, replacing any serialized
        // reference.
        rhythmCalibrationRoom = GameManager.Instance.RhythmCalibrationRoom;
        
        entryAnimation.HideInstant();

        // One back-action hint is created here and shared with both input steps.
        exitHint = hintsPanelController.CreateHint(Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back, exitCalibrationLString);
        nextBtn.SetInputIcon(Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select);
        
        // Both input steps measure against the calibration room's own rhythm context, not the main
        // one passed in.
        videoInputCalibrationStep.Init(rhythmCalibrationRoom.RhythmContext, exitHint);
        audioInputCalibrationStep.Init(rhythmCalibrationRoom.RhythmContext, exitHint);
        calibrationResultStep.Init();
    }
    
    public void Open(Action<Result> onClosed = null)
    {
        // Each Open call replaces the callback, so only the latest opener is notified on Close.
        this.onClosed = onClosed;
        
        shown = true;
        
        // Cleared so a Close before the sequence finishes reports an uncalibrated result instead
        // of a previous run's.
        result = null;
        
        entryAnimation.Show();
        
        rhythmCalibrationRoom.gameObject.SetActive(true);
        
        calibrationSequenceCoroutine = StartCoroutine(CalibrationSequenceCoro());
    }

    public void Hide() => Hide(false);
    
    /// <summary>
    /// Stops the running sequence and pauses the room's music but does not invoke the close
    /// callback; only Close does.
    /// </summary>
    public void Hide(bool instant = false)
    {
        shown = false;
        
        videoInputCalibrationStep.Hide();
        audioInputCalibrationStep.Hide();
        calibrationResultStep.Hide();
        
        if (instant)
        {
            entryAnimation.HideInstant();
        }
        else
        {
            entryAnimation.Hide();
        }
        
        if (calibrationSequenceCoroutine != null)
        {
            StopCoroutine(calibrationSequenceCoroutine);
            calibrationSequenceCoroutine = null;
        }
        
        rhythmCalibrationRoom.RhythmContext.MusicController.Pause();
    }
    
    public void Close()
    {
        Hide();
        
        // Falls back to Result(false, 0, 0) when the sequence never reached its end.
        onClosed?.Invoke(result != null 
            ? result 
            : new Result(false, 0, 0)); 

    }
    
    public void Enable()
    {
        
    }

    public void Disable()
    {
    }

    private IEnumerator CalibrationSequenceCoro()
    {
        videoInputCalibrationStep.Show();
        yield return new WaitUntil(() => videoInputCalibrationStep.Result != null);
        videoInputCalibrationStep.Hide();
        
        audioInputCalibrationStep.Show();
        yield return new WaitUntil(() => audioInputCalibrationStep.Result != null);
        audioInputCalibrationStep.Hide();

        // Measured offsets are negated before use, e.g. a visual step offset of 0.04 gives a
        // visual offset of -0.04.
        var visualOffset = -videoInputCalibrationStep.Result.Offset;
        var musicOffset = -audioInputCalibrationStep.Result.Offset;
        
        calibrationResultStep.Show(musicOffset, visualOffset);
        yield return new WaitUntil(() => calibrationResultStep.Result != null);
        calibrationResultStep.Hide();
        
        // Applied to the main context before Accepted is consulted; the accept flag is only
        // recorded in the Result.
        mainRhythmContext.LatencySettings.TimedEventsOffset = musicOffset;
        mainRhythmContext.LatencySettings.VisualOffsetRelativeToTimedEvents = visualOffset;
        result = new Result(calibrationResultStep.Result.Accepted, musicOffset, visualOffset);
        
        // Delivering the result to the Open callback still requires a separate Close call.
        OnExitRequested?.Invoke();
    }
}
