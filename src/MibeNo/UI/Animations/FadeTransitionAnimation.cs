/*
 * Fades a CanvasGroup between a hidden alpha (StartAlpha) and a shown alpha (ExitAlpha) as one
 * ITransitionAnimation, with a separate duration for each direction. Show and Revert kill the
 * running fade and start a new one on unscaled time; ShowInstant and RevertInstant set the alpha
 * directly. Alongside the alpha, Revert, RevertInstant and ShowInstant also set the group's
 * interactable and blocksRaycasts flags, while an animated Show leaves those flags untouched.
 */
using DG.Tweening;
using UnityEngine;

namespace MibeNo.UI.Animations
{
    public class FadeTransitionAnimation : ITransitionAnimation
    {
        private CanvasGroup TargetCanvasGroup { get; set; }
        private float StartAlpha { get; set; }
        private float ExitAlpha { get; set; }
        private float ShowDuration { get; set; }
        private float HideDuration { get; set; }
        private Ease Ease { get; set; }

        private Tween animationTween;

        public FadeTransitionAnimation(CanvasGroup targetCanvasGroup, float startAlpha, float exitAlpha, float showDuration, float hideDuration, Ease ease)
        {
            TargetCanvasGroup = targetCanvasGroup;
            StartAlpha = startAlpha;
            ShowDuration = showDuration;
            HideDuration = hideDuration;
            Ease = ease;
            ExitAlpha = exitAlpha;
        }

        /// <summary>
        /// Input flags are not changed here; EntryAnimation turns them on through its own delayed
        /// call.
        /// </summary>
        public void Show()
        {
            if (animationTween.IsActive())
            {
                animationTween.Kill();
            }

            animationTween = TargetCanvasGroup.DOFade(ExitAlpha, ShowDuration)
                .SetEase(Ease)
                .SetUpdate(true);
        }

        public void ShowInstant()
        {
            TargetCanvasGroup.alpha = ExitAlpha;
            TargetCanvasGroup.interactable = true;
            TargetCanvasGroup.blocksRaycasts = true;
        }

        public void Revert()
        {
            if (animationTween.IsActive())
            {
                animationTween.Kill();
            }

            animationTween = TargetCanvasGroup.DOFade(StartAlpha, HideDuration)
                .SetEase(Ease)
                .SetUpdate(true);
            
            // Input is blocked as soon as the fade-out starts rather than when it finishes.
            TargetCanvasGroup.interactable = false;
            TargetCanvasGroup.blocksRaycasts = false;
        }

        public void RevertInstant()
        {
            TargetCanvasGroup.alpha = StartAlpha;
            TargetCanvasGroup.interactable = false;
            TargetCanvasGroup.blocksRaycasts = false;
        }

        /// <summary>
        /// Kills the fade where it is, so the alpha stays at whatever value it had reached.
        /// </summary>
        public void Stop()
        {
            if (animationTween.IsActive())
            {
                animationTween.Kill();
            }
        }
    }
}
