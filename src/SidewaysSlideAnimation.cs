/*
 * Slides and fades a UI panel between a shown position and two hidden positions, one offset to the
 * left and one to the right. All three target states are built once in the constructor from the
 * panel's current anchored position. They are then switched through one shared animation context,
 * so a new state change goes through the same context as any transition still running. Optional
 * callbacks let the owner react when the panel becomes interactive or stops being interactive.
 */
using System;
using DG.Tweening;
using MibeNo.UI.Animations;
using UnityEngine;


public class SidewaysSlideAnimation
{
    private readonly CanvasGroup canvasGroup;
    private readonly float animationOffset;
    private readonly float animationDuration;

    /// <summary>
    /// Shared by every Show and Hide method, so all transitions on this panel go through one
    /// context.
    /// </summary>
    private readonly TargetStateAnimationsContext animationsContext = new();
    private readonly ITargetStateAnimation hiddenLeftStateAnimation;
    private readonly ITargetStateAnimation hiddenRightStateAnimation;
    private readonly ITargetStateAnimation shownStateAnimation;


    public SidewaysSlideAnimation(RectTransform rectTransform, CanvasGroup canvasGroup, float slideOffset,
        float animationDuration, Action enableInteraction = null, Action disableInteraction = null)
    {
        this.canvasGroup = canvasGroup;
        this.animationOffset = slideOffset;
        this.animationDuration = animationDuration;

        // Positions are fixed from the anchored position at construction time, so the panel must
        // sit at its resting spot when this runs. For example, a rest position of (0, 0) with an
        // offset of 300 gives a hidden-left target of (-300, 0).
        hiddenLeftStateAnimation = new CombinedTargetStateAnimation(
            new AnchoredPositionTargetStateAnimation(rectTransform,
                rectTransform.anchoredPosition + Vector2.left * slideOffset,
                animationDuration, Ease.OutCubic),
            new AlphaTargetStateAnimation(canvasGroup, 0.0f, animationDuration, Ease.OutCubic),
            new CanvasInteractabilityTargetStateAnimation(canvasGroup, false, 0.0f),
            new CallbackTargetStateAnimation(() => disableInteraction?.Invoke(), (0.0f)));

        hiddenRightStateAnimation = new CombinedTargetStateAnimation(
            new AnchoredPositionTargetStateAnimation(rectTransform,
                rectTransform.anchoredPosition + Vector2.right * slideOffset,
                animationDuration, Ease.OutCubic),
            new AlphaTargetStateAnimation(canvasGroup, 0.0f, animationDuration, Ease.OutCubic),
            new CanvasInteractabilityTargetStateAnimation(canvasGroup, false, 0.0f),
            new CallbackTargetStateAnimation(() => disableInteraction?.Invoke(), (0.0f)));

        // Interactability and the enable callback are given 0.8 of the duration, so with 0.3 s
        // they are timed at 0.24 s. Hiding passes 0 for both.
        shownStateAnimation = new CombinedTargetStateAnimation(
            new AnchoredPositionTargetStateAnimation(rectTransform, rectTransform.anchoredPosition,
                animationDuration, Ease.OutCubic),
            new AlphaTargetStateAnimation(canvasGroup, 1.0f, animationDuration, Ease.OutCubic),
            new CanvasInteractabilityTargetStateAnimation(canvasGroup, true, animationDuration * 0.8f),
            new CallbackTargetStateAnimation(() => enableInteraction?.Invoke(), animationDuration * 0.8f));
    }


    public void ShowFromLeft()
    {
        // Snapping to the left hidden state first makes the slide always start from the left
        // offset, whatever state the panel was in before.
        animationsContext.GoToStateInstant(hiddenLeftStateAnimation);
        animationsContext.GoToState(shownStateAnimation);
    }
    
    public void ShowFromRight()
    {
        animationsContext.GoToStateInstant(hiddenRightStateAnimation);
        animationsContext.GoToState(shownStateAnimation);
    }

    public void ShowInstant()
    {
        animationsContext.GoToStateInstant(shownStateAnimation);
    }


    public void HideToLeft()
    {
        animationsContext.GoToState(hiddenLeftStateAnimation);
    }

    public void HideToRight()
    {
        animationsContext.GoToState(hiddenRightStateAnimation);
    }

    public void HideInstant()
    {
        // Snaps to the right hidden state, not the left one.
        animationsContext.GoToStateInstant(hiddenRightStateAnimation);
    }
}
