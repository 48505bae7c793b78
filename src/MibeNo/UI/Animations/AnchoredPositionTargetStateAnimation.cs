using DG.Tweening;
using UnityEngine;

namespace MibeNo.UI.Animations
{
    /// <summary>
    /// Moves a RectTransform to one fixed anchored position on unscaled time; every entry point
    /// kills the running move first so moves never overlap.
    /// </summary>
    public class AnchoredPositionTargetStateAnimation : ITargetStateAnimation
    {
        private readonly RectTransform target;
        private readonly Vector2 anchoredPosition;
        private readonly float duration;
        private readonly Ease ease;

        private Tween currentTween;

        public AnchoredPositionTargetStateAnimation(RectTransform target, Vector2 anchoredPosition, float duration, Ease ease)
        {
            this.target = target;
            this.anchoredPosition = anchoredPosition;
            this.duration = duration;
            this.ease = ease;
        }

        public void Play()
        {
            Stop();

            currentTween = target.DOAnchorPos(anchoredPosition, duration)
                .SetEase(ease)
                .SetUpdate(true);
        }

        public void ShowEndState()
        {
            Stop();

            target.anchoredPosition = anchoredPosition;
        }

        public void Stop()
        {
            if (currentTween.IsActive())
            {
                currentTween.Kill();
            }
        }
    }
}
