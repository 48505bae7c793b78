using DG.Tweening;
using UnityEngine;

namespace MibeNo.UI.Animations
{
    /// <summary>
    /// Scales a transform to one fixed local scale on unscaled time; every entry point kills the
    /// running scale tween first so tweens never overlap.
    /// </summary>
    public class ScaleTargetStateAnimation : ITargetStateAnimation
    {
        private readonly Transform target;
        private readonly Vector3 scale;
        private readonly float animationDuration;
        private readonly Ease easeType;

        private Tween currentTween;

        public ScaleTargetStateAnimation(Transform target, Vector3 scale, float animationDuration, Ease easeType)
        {
            this.target = target;
            this.scale = scale;
            this.animationDuration = animationDuration;
            this.easeType = easeType;
        }

        public void Play()
        {
            Stop();

            currentTween = target.DOScale(scale, animationDuration)
                .SetEase(easeType)
                .SetUpdate(true);
        }

        public void ShowEndState()
        {
            Stop();

            target.localScale = scale;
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
