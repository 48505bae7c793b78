/*
 * Runs one calibration step that measures the delay between a song's beats and the player's
 * presses. Init must be called first to supply the rhythm context and the exit hint. Show resets
 * the calculator, starts the song and subscribes to beats. Update then records one press time per
 * frame until RequiredInputs presses are collected, and sets Result from the calculator's offset.
 * Hide pauses the song and unsubscribes; callers watch Result to learn when the step is done.
 */
using System.Collections;
using System.Collections.Generic;
using MibeNo.Audio;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using InputActionsSystem;

namespace UI.CalibrationScreen
{
    public class AudioInputCalibrationStep : MonoBehaviour
    {
        [SerializeField] private GameObject content;

        [SerializeField] private TMPro.TextMeshProUGUI titleText;
        [SerializeField] private TMPro.TextMeshProUGUI instructionText;
        [SerializeField] private TMPro.TextMeshProUGUI progressText;

        [SerializeField] private HintsPanelController hintsPanelController;

        [SerializeField] private Song calibrationSong;
        [SerializeField] private SoundEffect clickSound;

        [SerializeField] private LocalizedString titleLString;
        [SerializeField] private LocalizedString instructionLString;
        [SerializeField] private LocalizedString calibrationPressLString;

        [SerializeField] private TextInputActionsProcessor textInputActionsProcessor;

        private RythmContext rhythmContext;
        private CalibrationCalculator calibrationCalculator;

        private InputHint calibrationPressHint;
        private InputHint exitHint;

        private bool shown;

        /// <summary>
        /// Presses are ignored while this is set; InputBlockCoro sets it for 0.2 seconds of real
        /// time after each Show.
        /// </summary>
        private bool inputBlock;

        public AudioInputCalibrationResult Result { get; private set; }

        private const int RequiredInputs = 20;

        public void Init(RythmContext rhythmContext, InputHint exitHint)
        {

            this.rhythmContext = rhythmContext;
            this.exitHint = exitHint;

            content.gameObject.SetActive(false);

            calibrationPressHint = hintsPanelController.CreateHint(Singleton<InputManager>.GetInstance().ActionsHandler.UI_CalibrationInput, calibrationPressLString);
            calibrationPressHint.gameObject.SetActive(false);
        }

        public void Show()
        {
            // Ignoring a repeated Show keeps OnBeat from being subscribed twice and keeps progress
            // from being reset.
            if (shown)
            {
                return;
            }

            shown = true;
            // Each Show starts a fresh measurement by discarding the old result and all recorded
            // times.
            Result = null;
            calibrationCalculator = new();

            content.gameObject.SetActive(true);

            UpdateProgressText();

            hintsPanelController.ShowOnly(exitHint, calibrationPressHint);

            titleText.GetComponent<LocalizeStringEvent>().StringReference = titleLString;
            // The instruction text is set by hand here, because its Input placeholder is filled
            // with an input-icon tag that textInputActionsProcessor then converts.
            instructionText.GetComponent<LocalizeStringEvent>().StringReference = null;
            instructionText.text = textInputActionsProcessor.Process(instructionLString.GetLocalizedString
                (new Dictionary<string, string>()
                {
                    { "Input", "<input-icon name=\"" + nameof(InputActionsHandler.UI_CalibrationInput) + "\">" }
                }));

            rhythmContext.MusicController.PlaySong(calibrationSong);
            // This subscription is removed in Hide and again in OnDestroy.
            rhythmContext.BeatSystem.OnBeat += OnBeat;

            StartCoroutine(InputBlockCoro());
        }

        public void Hide()
        {
            if (!shown)
            {
                return;
            }

            shown = false;

            content.gameObject.SetActive(false);

            titleText.GetComponent<LocalizeStringEvent>().StringReference = null;
            titleText.text = "";

            instructionText.GetComponent<LocalizeStringEvent>().StringReference = null;
            instructionText.text = "";

            hintsPanelController.HideAll();

            rhythmContext.MusicController.Pause();
            rhythmContext.BeatSystem.OnBeat -= OnBeat;
        }

        private void Update()
        {
            if (!shown)
            {
                return;
            }

            // Once Result is set, further presses are ignored until the next Show.
            if (Result != null)
            {
                return;
            }

            if (inputBlock)
            {
                return;
            }

            if (Singleton<InputManager>.GetInstance().ActionsHandler.UI_CalibrationInput.WasPressedThisFrame)
            {
                // Press times come from SmoothDSP.ValueOnFrameStart in DSP time, the same clock as
                // the beat times registered in OnBeat.
                var dspTime = SmoothDSP.ValueOnFrameStart;
                calibrationCalculator.RegisterInputTime(dspTime);

                clickSound.Play();

                UpdateProgressText();

                // For example, the 20th press completes the step.
                if (calibrationCalculator.InputTimes.Count >= RequiredInputs)
                {
                    Result = new AudioInputCalibrationResult(calibrationCalculator.CalculateRequiredOffset().Offset);
                }
            }
        }

        private void OnDestroy()
        {
            // Removing a handler that was never added has no effect, so this covers an object
            // destroyed while shown as well as one already hidden.
            rhythmContext.BeatSystem.OnBeat -= OnBeat;
        }

        private void OnBeat()
        {
            // Each beat registers the DSP time from GetNextBeatDSPTime rather than the time at
            // which the event fired.
            var actualDSPBeatTime = rhythmContext.BeatSystem.GetNextBeatDSPTime(); ;
            calibrationCalculator.RegisterBeatTime(actualDSPBeatTime);
        }

        private void UpdateProgressText()
        {
            // Displays progress such as "7 / 20".
            progressText.text = $"{calibrationCalculator.InputTimes.Count} / {RequiredInputs}";
        }

        private IEnumerator InputBlockCoro()
        {
            inputBlock = true;
            yield return new WaitForSecondsRealtime(0.2f);
            inputBlock = false;
        }
    }

    public class AudioInputCalibrationResult
    {
        public float Offset { get; }

        public AudioInputCalibrationResult(float offset)
        {
            Offset = offset;
        }
    }
}
