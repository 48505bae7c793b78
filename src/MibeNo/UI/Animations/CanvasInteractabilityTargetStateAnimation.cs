/*
 * Switches a CanvasGroup's interactable and blocksRaycasts flags on or off together, optionally
 * after a delay. It wraps a CallbackTargetStateAnimation whose action sets both flags and forwards
 * every call to it, so delaying and cancelling work exactly as they do there.
 */
using UnityEngine;

namespace MibeNo.UI.Animations
{
    public class CanvasInteractabilityTargetStateAnimation : ITargetStateAnimation
    {
        private readonly CanvasGroup canvasGroup;
        private readonly bool interactable;

        private readonly CallbackTargetStateAnimation callbackTargetStateAnimation;

        public CanvasInteractabilityTargetStateAnimation(CanvasGroup canvasGroup, bool interactable, float delay)
        {
            this.canvasGroup = canvasGroup;
            this.interactable = interactable;

            callbackTargetStateAnimation = new CallbackTargetStateAnimation(() =>
            {
                canvasGroup.interactable = interactable;
                canvasGroup.blocksRaycasts = interactable;
            }, delay);
        }

        public void Play()
        {
            callbackTargetStateAnimation.Play();
        }

        public void ShowEndState()
        {
            callbackTargetStateAnimation.ShowEndState();
        }

        public void Stop()
        {
            callbackTargetStateAnimation.Stop();
        }
    }
}
