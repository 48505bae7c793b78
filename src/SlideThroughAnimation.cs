/*
 * Slides a panel out in one of two opposite directions, or back in to its resting position, fading
 * it as it moves. Awake records the resting position and builds every animation from it. Each
 * public call stops whatever is running before it starts its own animations. Slide-outs turn
 * interaction off at once. Slide-in turns interaction back on after a short delayed call, which is
 * tracked so it can be killed when the object is destroyed.
 */
using DG.Tweening;
using MibeNo.UI.Animations;
using Unity.VisualScripting;
using UnityEngine;


public class SlideThroughAnimation : MonoBehaviour
{
    [SerializeField] private RectTransform rectTransform;
    [Space]
    [SerializeField] private Vector2 slideOffset;
    [SerializeField] private float duration = 0.5f;
    [SerializeField] private Ease ease = Ease.OutCubic;

    private AnchoredPositionTargetStateAnimation slideOut1anim;
    private AnchoredPositionTargetStateAnimation slideOut2anim;
    private AnchoredPositionTargetStateAnimation slideInAnim;
    private FadeTransitionAnimation fadeAnim;
    private TweenTracker tweenTracker = new();
    private Tween interactionsTween;

    private CanvasGroup canvasGroup;


    private void Awake()
    {
        // SlideOut1 moves by minus the offset and SlideOut2 by plus the offset. With an offset of
        // (200, 0) from (0, 0), the targets are (-200, 0) and (200, 0).
        slideOut1anim = new AnchoredPositionTargetStateAnimation(rectTransform,
            rectTransform.anchoredPosition - slideOffset, duration, ease);

        slideOut2anim = new AnchoredPositionTargetStateAnimation(rectTransform,
            rectTransform.anchoredPosition + slideOffset, duration, ease);

        slideInAnim = new AnchoredPositionTargetStateAnimation(rectTransform,
            rectTransform.anchoredPosition, duration, ease);

        canvasGroup = rectTransform.GetComponent<CanvasGroup>();

        // Fading and interaction toggling both need a CanvasGroup, so one is added when the panel
        // has none.
        if (canvasGroup == null)
            canvasGroup = rectTransform.AddComponent<CanvasGroup>();

        fadeAnim = new FadeTransitionAnimation(canvasGroup, 0.0f, 1.0f, duration, duration, ease);
    }

    private void OnDestroy()
    {
        tweenTracker.KillTrackedTweens();
    }


    public void SlideOutInstant()
    {
        DisableInteractions();
        StopCurrentAnimations();

        slideOut1anim.ShowEndState();
        // Snaps to the slid-out position and the faded-out state with no tween.
        fadeAnim.RevertInstant();
    }

    public void SlideOut1()
    {
        DisableInteractions();
        StopCurrentAnimations();

        fadeAnim.Revert();
        slideOut1anim.Play();
    }
    
    public void SlideOut2()
    {
        DisableInteractions();
        StopCurrentAnimations();

        fadeAnim.Revert();
        slideOut2anim.Play();
    }


    public void SlideIn()
    {
        StopCurrentAnimations();

        fadeAnim.Show();
        slideInAnim.Play();

        // DOTween's IsActive extension returns false for a null tween, so this check is valid on
        // the first call.
        if (interactionsTween.IsActive())
            interactionsTween.Kill();

        // Interaction comes back at 0.3 of the duration, which is 0.15 s with the default 0.5 s,
        // while the slide is still moving.
        interactionsTween = DOVirtual.DelayedCall(duration * 0.3f, EnableInteractions);
        tweenTracker.Register(interactionsTween);
    }


    private void StopCurrentAnimations()
    {
        slideOut1anim.Stop();
        slideOut2anim.Stop();
        slideInAnim.Stop();
        fadeAnim.Stop();

        // Kills a pending re-enable of interaction, so a slide-out that starts right after a
        // slide-in is not made interactive again.
        if (interactionsTween.IsActive())
            interactionsTween.Kill();
    }

    private void EnableInteractions()
    {
        canvasGroup.interactable = canvasGroup.blocksRaycasts = true;
    }

    private void DisableInteractions()
    {
        canvasGroup.interactable = canvasGroup.blocksRaycasts = false;
    }
}
