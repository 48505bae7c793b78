/*
 * Runs a tap-along step that measures the player's input delay. Show restarts the shared beat
 * system at 120 BPM with no offset, and OnBeat feeds upcoming beat times into a fresh
 * CalibrationCalculator. Update adds the time of each calibration-button press to that same
 * calculator, and on the twentieth press stores the calculated offset in Result, which stays null
 * until then so callers can poll it. Init must run before Show, because Show uses the rhythm
 * context and the hint that Init builds. Hide removes the beat handler and clears the shared title
 * and instruction texts.
 */
using System.Collections;
using System.Collections.Generic;
using InputActionsSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using MibeNo;

namespace UI.CalibrationScreen
{
   /// <summary>
   /// Measures input delay. The player taps along to a 120 BPM beat until 20 taps are recorded.
   /// </summary>
   public class VideoInputCalibrationStep : MonoBehaviour
   {
      [SerializeField]
      private GameObject content;
      [SerializeField]
      private TextMeshProUGUI titleText;
      [SerializeField]
      private TextMeshProUGUI instructionText;
      [SerializeField]
      private TextMeshProUGUI progressText;
      [SerializeField]
      private FlashingCircle flashingCircle;
      [SerializeField]
      private HintsPanelController hintsPanelController;
      [SerializeField]
      private LocalizedString titleLString;
      [SerializeField]
      private LocalizedString instructionLString;
      [SerializeField]
      private LocalizedString calibrationPressLString;
      [SerializeField]
      private TextInputActionsProcessor textInputActionsProcessor;

      private RythmContext rhythmContext;
      private CalibrationCalculator calibrationCalculator;
      private InputHint calibrationPressHint;
      private InputHint exitHint;
      private bool shown;
      /// <summary>
      /// Set for 0.2 s by InputBlockCoro after each Show, and Update ignores presses while it is
      /// true.
      /// </summary>
      private bool inputBlock;
      private const int RequiredInputs = 20;

      public VideoInputCalibrationResult Result { get; private set; }

      public void Init(RythmContext rhythmContext, InputHint exitHint)
      {
         this.rhythmContext = rhythmContext;
         this.exitHint = exitHint;
         flashingCircle.SetBeatSystem(rhythmContext.BeatSystem);
         flashingCircle.Init();
         // Automatic flashing and the scale pulse are switched off, and Update flashes the circle
         // on each tap instead.
         flashingCircle.AutoFlash = false;
         flashingCircle.ScalePulse = false;
         content.gameObject.SetActive(false);
         calibrationPressHint = hintsPanelController.CreateHint((IInputAction)Singleton<InputManager>.GetInstance().ActionsHandler.UI_CalibrationInput, calibrationPressLString);
         // The hint stays hidden here and is passed to hintsPanelController.ShowOnly in Show.
         calibrationPressHint.gameObject.SetActive(false);
      }

      public void Show()
      {
         // The shown flag makes Show and Hide safe to call more than once, so handlers are never
         // added twice.
         if (shown)
            return;
         shown = true;
         Result = null;
         // A new calculator per Show drops the taps and beats from any earlier run, so progress
         // starts again at 0 / 20.
         calibrationCalculator = new CalibrationCalculator();
         content.gameObject.SetActive(true);
         flashingCircle.Clear();
         // The offset is reset before the beat restarts, so the beat times the taps are measured
         // against have no offset applied.
         rhythmContext.BeatSystem.SetOffset(0.0f);
         rhythmContext.BeatSystem.SetBPM(120f);
         // The song start is the same smoothed DSP clock that Update reads for taps, so beat and
         // tap times can be compared directly.
         rhythmContext.BeatSystem.NotifyNewSongStarted(SmoothDSP.CalculateCurrentDSPTime());
         rhythmContext.BeatSystem.OnBeat += new System.Action(this.OnBeat);
         hintsPanelController.ShowOnly(new InputHint[2]
         {
            exitHint,
            calibrationPressHint
         });
         UpdateProgressText();
         titleText.GetComponent<LocalizeStringEvent>().StringReference = titleLString;
         // The localize component is detached because the text is built by hand below, with the
         // Input placeholder filled by an input-icon tag that textInputActionsProcessor then
         // processes.
         instructionText.GetComponent<LocalizeStringEvent>().StringReference = null;
         instructionText.text = textInputActionsProcessor.Process(instructionLString.GetLocalizedString((object)new Dictionary<string, string>()
         {
            {
               "Input",
               "<input-icon name=\"UI_CalibrationInput\">"
            }
         }));
         // For 0.2 s any input is ignored, so a press that carries over from the previous screen
         // is not counted as a tap.
         StartCoroutine(InputBlockCoro());
      }

      public void Hide()
      {
         if (!shown)
            return;
         shown = false;
         content.gameObject.SetActive(false);
         titleText.GetComponent<LocalizeStringEvent>().StringReference = null;
         titleText.text = "";
         instructionText.GetComponent<LocalizeStringEvent>().StringReference = null;
         instructionText.text = "";
         hintsPanelController.HideAll();
         // Once the handler is removed, no beat times are recorded, and the shown check in Update
         // stops taps too.
         rhythmContext.BeatSystem.OnBeat -= new System.Action(this.OnBeat);
      }

      private void Update()
      {
         // Once Result is set, further taps are ignored.
         if (!shown || Result != null || inputBlock || !Singleton<InputManager>.GetInstance().ActionsHandler.UI_CalibrationInput.WasPressedThisFrame)
            return;
         double currentDspTime = SmoothDSP.CalculateCurrentDSPTime();
         calibrationCalculator.RegisterInputTime(currentDspTime);
         UpdateProgressText();
         flashingCircle.Flash();
         if (calibrationCalculator.InputTimes.Count < RequiredInputs)
            return;
         // Example: the twentieth tap makes the count 20, which is not below RequiredInputs, so
         // Result is set and later taps are skipped.
         Result = new VideoInputCalibrationResult(calibrationCalculator.CalculateRequiredOffset().Offset);
      }

      private void OnDestroy()
      {
         // Removes the beat handler if the object is destroyed without Hide being called first.
         rhythmContext.BeatSystem.OnBeat -= new System.Action(this.OnBeat);
      }

      private void OnBeat()
      {
         // The recorded time is the next scheduled beat, not the current one.
         double beatDspTime = rhythmContext.BeatSystem.GetNextBeatDSPTime();
         calibrationCalculator.RegisterBeatTime(beatDspTime);
      }

      private void UpdateProgressText()
      {
         // Example: after seven taps this shows "7 / 20".
         this.progressText.text = string.Format("{0} / {1}", (object)calibrationCalculator.InputTimes.Count, (object)RequiredInputs);
      }

      private IEnumerator InputBlockCoro()
      {
         inputBlock = true;
         // Realtime waiting means the 0.2 s block does not depend on Time.timeScale.
         yield return (object)new WaitForSecondsRealtime(0.2f);
         inputBlock = false;
      }
   }
}
