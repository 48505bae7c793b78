/*
 * Displays a hold-type quick-time prompt: a fill bar with a moving progress marker, then success
 * or failure icons and an early or late timing label. SetReady resets it, SetProgress is called as
 * the hold advances, and each end state fades the whole group to 0.1 alpha. While the object is
 * enabled, a coroutine spins the marker to a random angle every 0.05 seconds.
 */
using System.Collections;
using UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MibeNo.Utility;

public class QteHoldUI : MonoBehaviour
{
    [SerializeField] private AdaptiveInputActionIcon inputIcon;
    [SerializeField] private Image barFill;
    [SerializeField] private Image endFill;
    [SerializeField] private Image progressIndicator;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Image startSuccessIcon;
    [SerializeField] private Image endSuccessIcon;
    [SerializeField] private Image startFailIcon;
    [SerializeField] private Image endFailIcon;
    [SerializeField] private TextMeshProUGUI earlyTimingText;
    [SerializeField] private TextMeshProUGUI lateTimingText;

    private void OnEnable()
    {
        // Unity stops coroutines when the object is disabled, so restarting here on each enable
        // keeps one spin loop running.
        StartCoroutine(IndicatorRotationCoro());
    }

    public void SetInputAction(InputActionsSystem.IInputAction inputAction)
    {
        inputIcon.SetAction(inputAction);
    }

    public void SetReady()
    {
        barFill.fillAmount = 0f;
        endFill.enabled = false;
        
        progressIndicator.gameObject.SetActive(false);
        
        canvasGroup.alpha = 1f;

        startSuccessIcon.gameObject.SetActive(false);
        endSuccessIcon.gameObject.SetActive(false);
        startFailIcon.gameObject.SetActive(false);
        endFailIcon.gameObject.SetActive(false);
        earlyTimingText.gameObject.SetActive(false);
        lateTimingText.gameObject.SetActive(false);
    }

    public void SetProgress(float progress)
    {
        progressIndicator.gameObject.SetActive(true);
        // Progress serves both as the fill amount, so it lies in 0–1, and as the marker's
        // horizontal anchor.
        progressIndicator.rectTransform.SetAnchorsX(progress);
        progressIndicator.rectTransform.SetAnchoredPositionX(0f);
        barFill.fillAmount = progress;
        endFill.enabled = false;
    }
    
    public void SetReleasedEarly(float progress)
    {
        SetFailed(progress);
        earlyTimingText.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// Not releasing counts as a failure with a full bar, shown as a bar at 1 plus the late label.
    /// </summary>
    public void SetNotReleased()
    {
        SetFailed(1f);
        lateTimingText.gameObject.SetActive(true);
    }

    public void SetCompleted()
    {
        progressIndicator.gameObject.SetActive(false);
        
        barFill.fillAmount = 1f;
        endFill.enabled = true;

        // Completed and failed states both dim to 0.1 but leave the spin loop running; SetReady
        // restores full alpha.
        canvasGroup.alpha = .1f;

        startSuccessIcon.gameObject.SetActive(true);
        endSuccessIcon.gameObject.SetActive(true);
    }
    
    public void SetFailed(float progress)
    {
        progressIndicator.gameObject.SetActive(false);
        
        barFill.fillAmount = progress;
        endFill.enabled = false;

        canvasGroup.alpha = .1f;
        
        startFailIcon.gameObject.SetActive(true);
        endFailIcon.gameObject.SetActive(true);
    }

    private IEnumerator IndicatorRotationCoro()
    {
        while (true)
        {
            yield return new WaitForSeconds(.05f);
            progressIndicator.transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
        }
    }
}
