/*
 * Fades a CanvasGroup to one fixed alpha with a DOTween tween, as one ITargetStateAnimation. Play,
 * ShowEndState and Stop each kill the running tween first, so one instance never runs two fades at
 * once. ShowEndState sets the alpha directly instead of tweening. SetUpdate(true) runs the fade on
 * unscaled time, so it still moves while Time.timeScale is zero.
 */
using DG.Tweening;
using UnityEngine;

namespace MibeNo.UI.Animations
{
    public class AlphaTargetStateAnimation : ITargetStateAnimation
    {
        private readonly CanvasGroup canvasGroup;
        private readonly float alpha;
        private readonly float duration;
        private readonly Ease ease;

        /// <summary>
        /// Null until the first Play; DOTween's IsActive returns false for a null tween, so the
        /// guards below also work before any fade exists.
        /// </summary>
        private Tween currentTween;

        public AlphaTargetStateAnimation(CanvasGroup canvasGroup, float alpha, float duration, Ease ease)
        {
            this.canvasGroup = canvasGroup;
            this.alpha = alpha;
            this.duration = duration;
            this.ease = ease;
        }
        
        public void Play()
        {
            if (currentTween.IsActive())
            {
                currentTween.Kill();
            }

            currentTween = canvasGroup.DOFade(alpha, duration)
                .SetEase(ease)
                .SetUpdate(true);
        }

        public void ShowEndState()
        {
            if (currentTween.IsActive())
            {
                currentTween.Kill();
            }
            
            canvasGroup.alpha = alpha;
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
