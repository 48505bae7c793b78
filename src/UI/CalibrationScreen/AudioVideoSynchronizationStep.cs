/*
 * Runs the audio/video sync calibration step, in which a slider sets in milliseconds how late one
 * flashing circle fires compared with a reference circle, while beeps play on each beat. Init runs
 * first and wires the buttons, the slider, the divider marks and the hints. Show then resets the
 * offset, installs fresh latency settings and subscribes to beat and input events, and Hide
 * removes those same subscriptions. Left/right input, the on-screen buttons and slider drags all
 * end up in the slider's onValueChanged, which moves the adjusted circle. The step counts as
 * finished once the next button reports a click.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using InputActionsSystem;
using MibeNo.Audio;
using MibeNo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using MibeNo;

namespace UI.CalibrationScreen
{
   public class AudioVideoSynchronizationStep : MonoBehaviour
   {
      [SerializeField]
      private GameObject content;
      [SerializeField]
      private RectTransform videoCalibrationSection;
      [SerializeField]
      private FlashingCircle referenceFlashingCircle;
      [SerializeField]
      private FlashingCircle adjustedFlashingCircle;
      [SerializeField]
      private Button offsetDecreaseBtn;
      [SerializeField]
      private Button offsetIncreaseBtn;
      [SerializeField]
      private Slider slider;
      [SerializeField]
      private FieldPool<RectTransform> largeDividersPool;
      [SerializeField]
      private FieldPool<RectTransform> smallDividersPool;
      [SerializeField]
      private SoundEffect tactBeep;
      [SerializeField]
      private SoundEffect regularBeep;
      [SerializeField]
      private SoundEffect sliderChangeSound;
      [SerializeField]
      private LocalizedString audioVideoTitleLString;
      [SerializeField]
      private LocalizedString audioVideoDescLString;
      [SerializeField]
      private LocalizedString decreaseLString;
      [SerializeField]
      private LocalizedString increaseLString;
      [SerializeField]
      private HintsPanelController hintsPanelController;

      private FloatingButton nextBtn;
      private RythmContext rhythmContext;
      private TextMeshProUGUI titleText;
      private TextMeshProUGUI instructionText;
      private Action<InputHint[]> showHints;
      private InputHint increaseHint;
      private InputHint decreaseHint;
      private InputHint exitHint;
      private bool finished;
      private bool shown;

      public bool Finished
      {
         get
         {
            return finished;
         }
      }

      /// <summary>
      /// The slider holds milliseconds, so this gives seconds: a slider value of 40 yields 0.04.
      /// </summary>
      public float VisualOffset
      {
         get
         {
            return slider.value / 1000f;
         }
      }

      private BeatSystem BeatSystem
      {
         get
         {
            return rhythmContext.BeatSystem;
         }
      }

      /// <summary>
      /// Listeners are added on each call, so a second Init would make each button and slider
      /// change fire its handlers twice.
      /// </summary>
      public void Init(
         RythmContext rhythmContext,
         FloatingButton nextBtn,
         TextMeshProUGUI titleText,
         TextMeshProUGUI instructionText,
         Action<InputHint[]> showHints,
         InputHint exitHint)
      {
         this.rhythmContext = rhythmContext;
         this.nextBtn = nextBtn;
         this.titleText = titleText;
         this.instructionText = instructionText;
         this.showHints = showHints;
         this.exitHint = exitHint;
         // The hints are built once here and handed to showHints each time Show runs.
         decreaseHint = hintsPanelController.CreateHint((IInputAction)Singleton<InputManager>.GetInstance().ActionsHandler.UI_Left, decreaseLString);
         increaseHint = hintsPanelController.CreateHint((IInputAction)Singleton<InputManager>.GetInstance().ActionsHandler.UI_Right, increaseLString);
         // Both circles follow the same beat system and start with no delay, and only the adjusted
         // one is later moved by the slider.
         adjustedFlashingCircle.SetBeatSystem(rhythmContext.BeatSystem);
         adjustedFlashingCircle.SetDelay(0.0f);
         adjustedFlashingCircle.Init();
         referenceFlashingCircle.SetBeatSystem(rhythmContext.BeatSystem);
         referenceFlashingCircle.SetDelay(0.0f);
         referenceFlashingCircle.Init();
         offsetDecreaseBtn.onClick.AddListener((UnityAction)(() =>
         {
            ChangeOffset(-10f);
         }));
         offsetIncreaseBtn.onClick.AddListener((UnityAction)(() =>
         {
            ChangeOffset(10f);
         }));
         // Every way of changing the value (buttons, input actions, dragging) comes through here,
         // so the adjusted circle's delay always tracks the slider in seconds.
         slider.onValueChanged.AddListener((UnityAction<float>)(_ =>
         {
            adjustedFlashingCircle.SetDelay(this.slider.value / 1000f);
         }));
         // Places a tick every 10 ms from minValue to maxValue. For example, with a range of
         // -200..200 there are 41 ticks, and the 9 that fall on multiples of 50 are large.
         int minOffset = Mathf.RoundToInt(slider.minValue);
         int maxOffset = Mathf.RoundToInt(slider.maxValue);
         int smallDividerCount = 0;
         int largeDividerCount = 0;
         for (int index = minOffset; index <= maxOffset; index += 10)
         {
            RectTransform rectTransform;
            // C# % keeps the sign, so negative multiples of 50 such as -150 also give 0 and get a
            // large mark.
            if (index % 50 == 0)
            {
               ++largeDividerCount;
               // The pool is asked for as many instances as have been used so far, and the newest
               // one is taken for this tick.
               largeDividersPool.PrepareInstances(largeDividerCount);
               rectTransform = largeDividersPool.Instances[largeDividerCount - 1];
            }
            else
            {
               ++smallDividerCount;
               smallDividersPool.PrepareInstances(smallDividerCount);
               rectTransform = smallDividersPool.Instances[smallDividerCount - 1];
            }
            // Anchors each tick at its fraction of the range: in a -200..200 range, tick 0 sits at
            // (0+200)/400 = 0.5, the middle.
            RectTransformUtils.SetAnchorsX(rectTransform, (float)(index - minOffset) / (float)(maxOffset - minOffset));
            RectTransformUtils.SetAnchoredPositionX(rectTransform, 0.0f);
         }
         // The next button may carry handlers from elsewhere, so they are cleared before this
         // step's handler is attached.
         nextBtn.OnClicked = null;
         nextBtn.OnClicked += (Action)(() =>
         {
            finished = true;
         });
      }

      /// <summary>
      /// Shifts the offset by the step and runs the sum through MathUtility.Round(…, -1). Setting
      /// slider.value then clamps it to the slider range and raises onValueChanged if it changed.
      /// </summary>
      private void ChangeOffset(float deltaMiliseconds)
      {
         slider.value = MathUtility.Round(slider.value + deltaMiliseconds, -1);
      }

      /// <summary>
      /// Undoes what Show subscribed. Removing `new Action(this.X)` works because delegates with
      /// the same target and method compare equal.
      /// </summary>
      public void Hide()
      {
         shown = false;
         content.gameObject.SetActive(false);
         nextBtn.gameObject.SetActive(false);
         this.BeatSystem.OnBeat -= new Action(this.OnBeat);
         Singleton<InputManager>.GetInstance().ActionsHandler.UI_Right.Performed -= new Action<ButtonInputContext>(this.Increase_performed);
         Singleton<InputManager>.GetInstance().ActionsHandler.UI_Left.Performed -= new Action<ButtonInputContext>(this.Decrease_performed);
         Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select.Performed -= new Action<ButtonInputContext>(this.Next_performed);
      }

      /// <summary>
      /// Show and Hide should alternate, because each Show adds another subscription to the beat
      /// and input events.
      /// </summary>
      public void Show()
      {
         shown = true;
         finished = false;
         slider.value = 0.0f;
         // Replaces the context's latency settings with a freshly created default instance while
         // calibrating.
         rhythmContext.LatencySettings = ScriptableObject.CreateInstance<LatencySettings>();
         content.gameObject.SetActive(true);
         titleText.text = audioVideoTitleLString.GetLocalizedString();
         // The localized description has placeholders that are filled with rich-text color tags,
         // so its two highlighted spans are drawn in color.
         instructionText.text = audioVideoDescLString.GetLocalizedString((object)new Dictionary<string, string>()
         {
            {
               "Highlight1Start",
               "<color=#ADF>"
            },
            {
               "Highlight1End",
               "</color>"
            },
            {
               "Highlight2Start",
               "<color=#ADF>"
            },
            {
               "Highlight2End",
               "</color>"
            }
         });
         nextBtn.gameObject.SetActive(true);
         showHints(new InputHint[3]
         {
            decreaseHint,
            increaseHint,
            exitHint
         });
         this.BeatSystem.OnBeat += new Action(this.OnBeat);
         Singleton<InputManager>.GetInstance().ActionsHandler.UI_Right.Performed += new Action<ButtonInputContext>(this.Increase_performed);
         Singleton<InputManager>.GetInstance().ActionsHandler.UI_Left.Performed += new Action<ButtonInputContext>(this.Decrease_performed);
         Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select.Performed += new Action<ButtonInputContext>(this.Next_performed);
      }

      private void Next_performed(ButtonInputContext ctx)
      {
         nextBtn.NotifyClicked();
      }

      /// <summary>
      /// Only digital presses step the offset, and analog input is ignored so a held stick doesn't
      /// count. Invoking the button's onClick reuses the ±10 ms path.
      /// </summary>
      private void Increase_performed(ButtonInputContext ctx)
      {
         if (ctx.AnalogSource)
            return;
         offsetIncreaseBtn.onClick.Invoke();
         sliderChangeSound.Play();
      }

      private void Decrease_performed(ButtonInputContext ctx)
      {
         if (ctx.AnalogSource)
            return;
         offsetDecreaseBtn.onClick.Invoke();
         sliderChangeSound.Play();
      }

      /// <summary>
      /// Schedules the beep on the audio DSP clock at the next beat so it lands exactly on the
      /// beat. The beep is the tact sound when the next beat's index is a multiple of 4 (e.g.
      /// CurrentBeat 3 → 4 % 4 = 0) and the regular sound otherwise.
      /// </summary>
      private void OnBeat()
      {
         ((this.BeatSystem.CurrentBeat + 1) % 4 == 0 ? tactBeep : regularBeep).PlayScheduled(this.BeatSystem.GetNextBeatDSPTime());
      }
   }
}
