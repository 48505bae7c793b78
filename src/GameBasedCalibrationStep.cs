/*
 * Runs an input-latency calibration screen. Show installs latency settings built from the given
 * music and visual delays, subscribes to the rhythm room's timed-event queue and enables the
 * calibration input layer. While the screen is shown, Update sends each calibration press to
 * OnCalibrationInput, which feeds press times into a fresh CalibrationCalculator alongside the
 * beat times from queued events. Once requiredSamples presses are in, the computed offset goes to
 * UserOffset and the room view fades out. Hide undoes the subscription and the input layer and
 * brings the gameplay background back.
 */
using System.Collections.Generic;
using DG.Tweening;
using GameplayBackgrounds;
using TMPro;
using UltEvents;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class GameBasedCalibrationStep : MonoBehaviour {
	[SerializeField] GameObject content;
	[SerializeField] RectTransform inputCalibrationSection;
	[SerializeField] RhythmCalibrationRoom rhythmCalibrationRoom;
	[SerializeField] RawImage calibrationRoomImage;
	[SerializeField] CanvasGroup calibrationRoomView;
	[SerializeField] HintsPanelController hintsPanelController;
	
	[SerializeField] LocalizedString inputCalibTitleLString;
	[SerializeField] LocalizedString inputCalibDescLString;
	[SerializeField] LocalizedString beatPressLString;
	
	/// <summary>
	/// Number of presses collected before the offset is computed; it is also the denominator in the
	/// progress text.
	/// </summary>
	int requiredSamples = 20;
	
	public CalibrationScreen.InputCallibrationResult Result { get; private set; }
	
	public float UserOffset { get; private set; }
	private bool finished;
	public bool Finished => finished;
	private bool shown;
	
	private BeatSystem BeatSystem => rhythmCalibrationRoom.RhythmContext.BeatSystem;
	private TimedEventsQueue TimedEventsQueue => rhythmCalibrationRoom.RhythmContext.TimedEventsQueue;
	private TimeContext TimeContext => rhythmCalibrationRoom.RhythmContext.TimeContext;
	private CalibrationCalculator calibrationCalculator;
	
	private TextMeshProUGUI titleText;
	private TextMeshProUGUI instructionText;
	private System.Action<InputHint[]> showHints;
	private TextInputActionsProcessor textInputActionsProcessor;
	private TextMeshProUGUI progressText;

	private InputHint attackHint;
	private InputHint exitHint;
	private DelayedInput delayedInput;
	private Coroutine blockCoro;

	public void Update() {
		// Before the first Show, calibrationCalculator is still null, so this guard keeps input
		// from reaching it.
		if (!shown) {
			return;
		}

		delayedInput.Update();
		if (delayedInput.WasPerformedThisFrame()) {
			OnCalibrationInput();
			// Returning here stops a press from being counted twice when both the delayed input
			// and the direct action fire in the same frame.
			return;
		}

		var input = InputManager.GetInstance().ActionsHandler.UI_CalibrationInput;
		if (input.WasPressedThisFrame) {
			OnCalibrationInput();
		}
	}

	public void Init() {
		// Must run before Show, which passes attackHint to the hints panel.
		attackHint = hintsPanelController.CreateHint(InputManager.GetInstance().ActionsHandler.UI_CalibrationInput, beatPressLString);
	}

	public void Hide() {
		shown = false;
		
		content.gameObject.SetActive(false);
		Camera.main.GetComponentInChildren<BackgroundController>(true).gameObject.SetActive(true);
		
		// Without this unsubscription, the next Show would add a second handler and every beat
		// would be registered twice.
		TimedEventsQueue.OnEventAdded -= OnNewTimedEvent;
		InputManager.GetInstance().ActionsHandler.DeactivateCalibrationLayer();
	}

	public void Show(float musicDelay, float visualIndicatorsDelay) {
		shown = true;
		
		// A new calculator on each Show discards the presses and beats from any earlier attempt.
		calibrationCalculator = new CalibrationCalculator();

		finished = false;
		
		Camera.main.GetComponentInChildren<BackgroundController>(true).gameObject.SetActive(false);

		// A fresh settings instance carries the delays under test into the room's rhythm context
		// for this session.
		var settings = ScriptableObject.CreateInstance<LatencySettings>();
		settings.TimedEventsOffset = musicDelay;
		settings.VisualOffsetRelativeToTimedEvents = visualIndicatorsDelay;
		rhythmCalibrationRoom.RhythmContext.LatencySettings = settings;

		showHints(new[] { attackHint, exitHint });

		calibrationRoomImage.SetNativeSize();
		calibrationRoomView.alpha = 1;
		content.gameObject.SetActive(true);
		
		titleText.text = inputCalibTitleLString.GetLocalizedString();
		var instructionReplacements = new Dictionary<string, string>() {
			{ "Input", "<input-icon name=\"UI_CalibrationInput\">" }
		};
		instructionText.text = textInputActionsProcessor.Process(inputCalibDescLString
			.GetLocalizedString(instructionReplacements));
		
		UpdateProgressText();
		
		TimedEventsQueue.OnEventAdded += OnNewTimedEvent;
		InputManager.GetInstance().ActionsHandler.ActivateCalibrationLayer();
	}
	
	private void OnCalibrationInput() {
		// Presses past the required count are ignored, so the offset is computed only once per
		// Show.
		if (calibrationCalculator.InputTimes.Count >= requiredSamples) {
			return;
		}
		
		rhythmCalibrationRoom.PerformAttack();
		
		// Frame-start time from the rhythm context's TimeContext is recorded, so presses share a
		// clock with that context.
		calibrationCalculator.RegisterInputTime(TimeContext.TimeAtFrameStart);
		
		UpdateProgressText();
		
		
		// Equality is enough here because the guard above stops the count from ever going past
		// requiredSamples.
		if (calibrationCalculator.InputTimes.Count == requiredSamples) {
			var calculationResult = calibrationCalculator.CalculateRequiredOffset();
			
			UserOffset = calculationResult.Offset;
			
			var offset = -UserOffset;
			var visualOffset = rhythmCalibrationRoom.RhythmContext.LatencySettings.VisualOffsetRelativeToTimedEvents;
			
			// SetUpdate(true) runs the fade on unscaled time, so it completes even when
			// Time.timeScale is 0.
			calibrationRoomView.DOFade(0, 0.3f).SetUpdate(true);
			
			InputManager.GetInstance().ActionsHandler.DeactivateCalibrationLayer();
		}
	}

	private void OnNewTimedEvent(TimedEvent timedEvent) {
		// Only events queued between Show and Hide are recorded, since the handler is subscribed
		// only for that span.
		calibrationCalculator.RegisterBeatTime(timedEvent.TimeRange.TargetTime);
	}

	void UpdateProgressText() {
		progressText.text = $"{calibrationCalculator.InputTimes.Count}/{requiredSamples}";
	}
}
