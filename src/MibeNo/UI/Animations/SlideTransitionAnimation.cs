/*
 * Moves a RectTransform's anchored position between two positions fixed at construction: Show
 * tweens to the end position over showDuration, Revert to the start position over hideDuration,
 * and the instant variants set the position at once. Each entry point first kills the stored
 * tween, so only one slide runs and a new call takes over from where the rect was left.
 */
using DG.Tweening;
using UnityEngine;

namespace MibeNo.UI.Animations
{
    /// <summary>
    /// Slides a RectTransform between a start (hidden) anchored position and an end (shown) one on
    /// unscaled time. Show and Revert move from wherever the rect is now.
    /// </summary>
    public class SlideTransitionAnimation : ITransitionAnimation
    {
        private readonly RectTransform target;
        private readonly Vector2 startPosition;
        private readonly Vector2 endPosition;
        private readonly float showDuration;
        private readonly float hideDuration;
        private readonly Ease ease;

        private Tween animationTween;

        public SlideTransitionAnimation(RectTransform target, Vector2 startPosition, Vector2 endPosition, float showDuration, float hideDuration, Ease ease)
        {
            this.target = target;
            this.startPosition = startPosition;
            this.endPosition = endPosition;
            this.showDuration = showDuration;
            this.hideDuration = hideDuration;
            this.ease = ease;
        }

        public void Show()
        {
            // Killing first matters: a tween still running would keep writing the anchored
            // position alongside the new one, and the two would fight over the rect.
            Stop();

            animationTween = target.DOAnchorPos(endPosition, showDuration)
                .SetEase(ease)
                .SetUpdate(true);
        }

        public void ShowInstant()
        {
            Stop();

            target.anchoredPosition = endPosition;
        }

        public void Revert()
        {
            Stop();

            animationTween = target.DOAnchorPos(startPosition, hideDuration)
                .SetEase(ease)
                .SetUpdate(true);
        }

        public void RevertInstant()
        {
            Stop();

            target.anchoredPosition = startPosition;
        }

        public void Stop()
        {
            if (animationTween.IsActive())
            {
                animationTween.Kill();
            }
        }
    }
}
