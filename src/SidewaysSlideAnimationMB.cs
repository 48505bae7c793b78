/*
 * Puts the slide animation on a component, so its offset and duration can be set in the inspector.
 * The panel's enable and disable callbacks are re-exposed as events.
 */
using System;
using UnityEngine;


public class SidewaysSlideAnimationMB : MonoBehaviour
{
    public event Action OnEnableInteraction;
    public event Action OnDisableInteraction;

    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private float slideOffset = 300.0f;
    [SerializeField] private float animationDuration = 0.3f;

    /// <summary>
    /// Created in Awake, so calling any public method before Awake has run would hit a null
    /// reference.
    /// </summary>
    private SidewaysSlideAnimation sidewaysSlideAnimation;


    private void Awake()
    {
        // The lambdas read the events when they fire, not when they are created, so handlers
        // subscribed after Awake are still called.
        sidewaysSlideAnimation = new SidewaysSlideAnimation(rectTransform, canvasGroup, slideOffset,
            animationDuration, () => OnEnableInteraction?.Invoke(), () => OnDisableInteraction?.Invoke());
    }

    public void ShowFromLeft()
    {
        sidewaysSlideAnimation.ShowFromLeft();
    }
    
    public void ShowFromRight()
    {
        sidewaysSlideAnimation.ShowFromRight();
    }

    public void ShowInstant()
    {
        sidewaysSlideAnimation.ShowInstant();
    }

    
    public void HideToLeft()
    {
        sidewaysSlideAnimation.HideToLeft();
    }

    public void HideToRight()
    {
        sidewaysSlideAnimation.HideToRight();
    }

    public void HideInstant()
    {
        sidewaysSlideAnimation.HideInstant();
    }
}
