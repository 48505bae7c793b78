using DG.Tweening;
using UnityEngine;

namespace MibeNo.UI.Animations
{
    /// <summary>
    /// Scales a transform between a start (hidden) scale and an end (shown) scale on unscaled time.
    /// Show and Revert tween from wherever the transform is now, so an interrupted transition turns
    /// back smoothly.
    /// </summary>
    public class ScaleTransitionAnimation : ITransitionAnimation
    {
        private readonly Transform target;
        private readonly Vector3 startScale;
        private readonly Vector3 endScale;
        private readonly float showDuration;
        private readonly float hideDuration;
        private readonly Ease ease;

        private Tween animationTween;

        public ScaleTransitionAnimation(Transform target, Vector3 startScale, Vector3 endScale, float showDuration, float hideDuration, Ease ease)
        {
            this.target = target;
            this.startScale = startScale;
            this.endScale = endScale;
            this.showDuration = showDuration;
            this.hideDuration = hideDuration;
            this.ease = ease;
        }

        public void Show()
        {
            Stop();

            animationTween = target.DOScale(endScale, showDuration)
                .SetEase(ease)
                .SetUpdate(true);
        }

        public void ShowInstant()
        {
            Stop();

            target.localScale = endScale;
        }

        public void Revert()
        {
            Stop();

            animationTween = target.DOScale(startScale, hideDuration)
                .SetEase(ease)
                .SetUpdate(true);
        }

        public void RevertInstant()
        {
            Stop();

            target.localScale = startScale;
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
