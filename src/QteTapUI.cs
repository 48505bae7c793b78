/*
 * Shows a tap prompt's input icon and swaps it to a dimmed icon with a success or fail mark;
 * ResetState restores full alpha and hides both marks.
 */
using DG.Tweening;
using UI;
using MibeNo.UI.Animations;
using UnityEngine;

public class QteTapUI : MonoBehaviour
{
    [SerializeField] private AdaptiveInputActionIcon inputIcon;
    [SerializeField] private CanvasGroup inputIconCanvasGroup;
    [SerializeField] private EntryAnimation successIcon;
    [SerializeField] private EntryAnimation failIcon;

    public void SetAction(InputActionsSystem.IInputAction inputAction)
    {
        inputIcon.SetAction(inputAction);
    }

    public void ShowCompleted()
    {
        // Killing first stops an earlier fade from overriding this one; the zero duration makes
        // the fade to 0.2 immediate.
        inputIconCanvasGroup.DOKill();
        inputIconCanvasGroup.DOFade(.2f, 0f).SetEase(Ease.OutQuad);
        successIcon.Show();
    }

    public void ShowFailed()
    {
        inputIconCanvasGroup.DOKill();
        inputIconCanvasGroup.DOFade(.2f, 0f).SetEase(Ease.OutQuad);
        failIcon.Show();
    }

    public void ResetState()
    {
        inputIconCanvasGroup.DOKill();
        inputIconCanvasGroup.alpha = 1f;
        successIcon.HideInstant();
        failIcon.HideInstant();
    }
}
