/*
 * Displays one measured input delay as a signed millisecond value plus a localized rating, and
 * animates its own appearance and removal. SetValue converts seconds to a rounded millisecond
 * label, colours it by sign, and picks good, fine or bad feedback from two thresholds. PopIn and
 * PopOut grow or collapse the row's height, opacity and vertical scale over half a second, using
 * the height cached in Awake as the full size.
 */
using DG.Tweening;
using MibeNo.Dialogues;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class InputDelayRow : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI delayText = null;
    [SerializeField] private TextMeshProUGUI feedbackText = null;
    [SerializeField] private LayoutElement layoutElement = null;
    [SerializeField] private CanvasGroup canvasGroup = null;
    [SerializeField] private HorizontalLayoutGroup layout = null;

    [Space]
    [SerializeField] private UnityEngine.Localization.LocalizedString goodDelayFeedbackLString = null;
    [SerializeField] private UnityEngine.Localization.LocalizedString fineDelayFeedbackLString = null;
    [SerializeField] private UnityEngine.Localization.LocalizedString badDelayFeedbackLString = null;

    [Space]
    [SerializeField] private Color goodDelayFeedbackColor;
    [SerializeField] private Color fineDelayFeedbackColor;
    [SerializeField] private Color badDelayFeedbackColor;

    [Space]
    [SerializeField] private Color positiveDelayColor;
    [SerializeField] private Color negativeDelayColor;

    [Space]
    [SerializeField] private float fineDelayThreshold = 0.04f;
    [SerializeField] private float badDelayThreshold = 0.08f;

    private float originalLayoutElementHeight = 0f;

    private enum DelayRating
    {
        Good,
        Fine,
        Bad,
    }

    private void Awake()
    {
        // Must run before PopIn or PopOut, because both use this value as the row's full height.
        originalLayoutElementHeight = layoutElement.preferredHeight;
    }

    public void SetValue(float delay)
    {
        float absDelay = Mathf.Abs(delay);
        int millisec = Mathf.RoundToInt(delay * 1000f);
        // The format gives "+23 ms" for 0.0234, "-50 ms" for -0.05, and "0 ms" whenever the delay
        // rounds to zero.
        delayText.text = millisec.ToString("+#;-#;0") + " ms";
        // The colour follows the unrounded sign, so -0.0004 shows "0 ms" in the negative colour.
        delayText.color = delay >= 0f ? positiveDelayColor : negativeDelayColor;

        // Uses the magnitude, so early and late inputs rate alike: 0.05 and -0.05 both give Fine,
        // and exactly 0.04 already counts as Fine.
        DelayRating rating = absDelay < fineDelayThreshold ? DelayRating.Good : absDelay < badDelayThreshold ? DelayRating.Fine : DelayRating.Bad;
        switch (rating)
        {
            case DelayRating.Good:
                feedbackText.GetComponent<LocalizeStringEvent>().StringReference = goodDelayFeedbackLString;
                feedbackText.color = goodDelayFeedbackColor;
                break;
            case DelayRating.Fine:
                feedbackText.GetComponent<LocalizeStringEvent>().StringReference = fineDelayFeedbackLString;
                feedbackText.color = fineDelayFeedbackColor;
                break;
            case DelayRating.Bad:
                feedbackText.GetComponent<LocalizeStringEvent>().StringReference = badDelayFeedbackLString;
                feedbackText.color = badDelayFeedbackColor;
                break;
        }
    }

    public void PopIn()
    {
        // The start values are forced first, so each pop plays the full animation whatever state
        // the row was left in.
        layoutElement.preferredHeight = 0f;
        canvasGroup.alpha = 0f;
        layout.transform.localScale = new Vector3(1f, 0f, 1f);

        // SetUpdate(true) makes these tweens ignore Time.timeScale, so they still play when the
        // game is paused or slowed.
        layoutElement.DOPreferredSize(new Vector2(0f, originalLayoutElementHeight), 0.5f, false).SetEase(DG.Tweening.Ease.OutQuad).SetUpdate(true);
        canvasGroup.DOFade(1f, 0.5f).SetEase(DG.Tweening.Ease.OutQuad).SetUpdate(true);
        layout.transform.DOScaleY(1f, 0.5f).SetEase(DG.Tweening.Ease.OutQuad).SetUpdate(true);
    }

    public void PopOut()
    {
        layoutElement.preferredHeight = originalLayoutElementHeight;
        canvasGroup.alpha = 1f;
        layout.transform.localScale = new Vector3(1f, 1f, 1f);

        layoutElement.DOPreferredSize(new Vector2(0f, 0f), 0.5f, false).SetEase(DG.Tweening.Ease.OutQuad).SetUpdate(true);
        canvasGroup.DOFade(0f, 0.5f).SetEase(DG.Tweening.Ease.OutQuad).SetUpdate(true);
        layout.transform.DOScaleY(0f, 0.5f).SetEase(DG.Tweening.Ease.OutQuad).SetUpdate(true);
    }
}
