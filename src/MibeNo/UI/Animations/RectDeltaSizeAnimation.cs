/*
 * Drives a RectTransform's sizeDelta through ITransitionAnimation: Show and Revert both go through
 * TweenTo, which kills the stored tween and starts a new one, while the instant variants kill it
 * and set the size at once, so only one resize runs at a time.
 */
using DG.Tweening;
using UnityEngine;

namespace MibeNo.UI.Animations
{
    /// <summary>
    /// Resizes a RectTransform between the size delta it has when the animation is built (the
    /// reverted state) and a given size delta (the shown state), on unscaled time.
    /// </summary>
    public class RectDeltaSizeAnimation : ITransitionAnimation
    {
        private readonly RectTransform target;
        private readonly Vector2 startSizeDelta;
        private readonly Vector2 shownSizeDelta;
        private readonly float duration;
        private readonly Ease ease;

        private Tween animationTween;

        public RectDeltaSizeAnimation(RectTransform target, Vector2 shownSizeDelta, float duration, Ease ease)
        {
            this.target = target;
            this.shownSizeDelta = shownSizeDelta;
            this.duration = duration;
            this.ease = ease;
            // Read once here, so Revert always returns to the size the rect had when this object
            // was built, not to any size it gets later.
            startSizeDelta = target.sizeDelta;
        }

        public void Show()
        {
            TweenTo(shownSizeDelta);
        }

        public void ShowInstant()
        {
            Stop();

            target.sizeDelta = shownSizeDelta;
        }

        public void Revert()
        {
            TweenTo(startSizeDelta);
        }

        public void RevertInstant()
        {
            Stop();

            target.sizeDelta = startSizeDelta;
        }

        public void Stop()
        {
            if (animationTween.IsActive())
            {
                animationTween.Kill();
            }
        }

        private void TweenTo(Vector2 sizeDelta)
        {
            Stop();

            // The getter reads the live sizeDelta, so a Revert during Show starts from the partly
            // resized rect; SetTarget ties the tween to the rect for DOTween calls keyed on that
            // target.
            animationTween = DOTween.To(() => target.sizeDelta, x => target.sizeDelta = x, sizeDelta, duration)
                .SetEase(ease)
                .SetUpdate(true)
                .SetTarget(target);
        }
    }
}
