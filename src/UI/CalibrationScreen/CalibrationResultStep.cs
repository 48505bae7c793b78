/*
 * Shows the final calibration summary with the suggested music and video offsets, and lets the
 * user accept or discard them with the buttons or the select/back actions. Result stays null while
 * the summary is open and becomes a CalibrationResult as soon as either button reports a click.
 * Init hides everything once, Show fills in the text and subscribes to input, and Hide
 * unsubscribes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

namespace UI.CalibrationScreen
{
   public class CalibrationResultStep : MonoBehaviour
   {
      [SerializeField]
      private GameObject content;
      [SerializeField]
      private TextMeshProUGUI resultText;
      [SerializeField]
      private FloatingButton discardBtn;
      [SerializeField]
      private FloatingButton acceptBtn;
      [SerializeField]
      private LocalizedString calibFinishedLString;
      [SerializeField]
      private LocalizedString suggestedCorrectionsLString;
      [SerializeField]
      private LocalizedString musicOffsetLString;
      [SerializeField]
      private LocalizedString videoOffsetLString;

      /// <summary>
      /// Null until a choice is made after the latest Show, then holds whether the offsets were
      /// accepted.
      /// </summary>
      public CalibrationResult Result { get; private set; }

      public void Init()
      {
         // The buttons get the icons of the select and back actions, which are the same actions
         // that trigger them in Show.
         acceptBtn.SetInputIcon(Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select);
         discardBtn.SetInputIcon(Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back);
         acceptBtn.gameObject.SetActive(false);
         discardBtn.gameObject.SetActive(false);
         content.gameObject.SetActive(false);
      }

      public void Show(float musicOffset, float visualOffset)
      {
         // Clearing the previous outcome means a stale result from an earlier Show can't be
         // mistaken for a new choice.
         Result = null;
         content.gameObject.SetActive(true);
         resultText.gameObject.SetActive(true);
         // Offsets arrive in seconds and are shown as rounded milliseconds: a musicOffset of
         // 0.0234 prints as "23 ms".
         resultText.text = calibFinishedLString.GetLocalizedString() + "\n\n" + suggestedCorrectionsLString.GetLocalizedString() + ":\n" + musicOffsetLString.GetLocalizedString() + string.Format(": {0} ms\n", (object)Mathf.RoundToInt(musicOffset * 1000f)) + videoOffsetLString.GetLocalizedString() + string.Format(": {0} ms", (object)Mathf.RoundToInt(visualOffset * 1000f));
         acceptBtn.gameObject.SetActive(true);
         discardBtn.gameObject.SetActive(true);
         // Existing handlers are dropped first so each button sets Result exactly once per Show.
         acceptBtn.OnClicked = null;
         acceptBtn.OnClicked += (Action)(() =>
         {
            Result = new CalibrationResult(true);
         });
         discardBtn.OnClicked = null;
         discardBtn.OnClicked += (Action)(() =>
         {
            Result = new CalibrationResult(false);
         });
         // Select maps to accept and back maps to discard, and Hide removes both handlers again.
         Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select.Performed += new Action<InputActionsSystem.ButtonInputContext>(this.PopupPrimaryAction_performed);
         Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back.Performed += new Action<InputActionsSystem.ButtonInputContext>(this.Back_performed);
      }

      public void Hide()
      {
         content.gameObject.SetActive(false);
         acceptBtn.gameObject.SetActive(false);
         discardBtn.gameObject.SetActive(false);
         Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select.Performed -= new Action<InputActionsSystem.ButtonInputContext>(this.PopupPrimaryAction_performed);
         Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back.Performed -= new Action<InputActionsSystem.ButtonInputContext>(this.Back_performed);
      }

      private void Back_performed(InputActionsSystem.ButtonInputContext ctx)
      {
         discardBtn.NotifyClicked();
      }

      private void PopupPrimaryAction_performed(InputActionsSystem.ButtonInputContext ctx)
      {
         acceptBtn.NotifyClicked();
      }
   }
}
