/*
 * Shows and hides a RectTransform by rebuilding slide, fade and scale transitions, chosen by
 * inspector flags, on each call and running them forward for Show or in reverse for Hide. The
 * shown pose comes from the target's anchored position and scale, captured once and serialized. A
 * nullable shown flag turns repeated Show or Hide calls into no-ops. Show turns input on after a
 * delay and fires its callback after the show duration; Hide turns input off at once and fires its
 * callback after the hide duration, all on unscaled time.
 */
using System.Collections.Generic;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

namespace MibeNo.UI.Animations
{
    public class EntryAnimation : MonoBehaviour
    {
        [SerializeField] private RectTransform target;

        [Space]
        [SerializeField] private bool useAssymetricDurations;
        
        /// <summary>
        /// Used for both directions unless useAssymetricDurations is set; ShowDuration and
        /// HideDuration pick between the two modes.
        /// </summary>
        [SerializeField, HideIf(nameof(useAssymetricDurations))] private float duration = 0.5f;
        [SerializeField, ShowIf(nameof(useAssymetricDurations))] private float showDuration = 0.5f;
        [SerializeField, ShowIf(nameof(useAssymetricDurations))] private float hideDuration = 0.5f;

        [Space]
        [SerializeField] private Ease ease = Ease.OutCubic;

        [SerializeField] private bool useNormalizedInteractionEnableDelay = true;

        /// <summary>
        /// Fraction of the show duration after which input is turned back on.
        /// </summary>
        [SerializeField, Range(0f, 1f), ShowIf(nameof(useNormalizedInteractionEnableDelay))] private float interactionEnableNormalizedDelay = 0.3f;
        
        /// <summary>
        /// Seconds before input is turned back on; a duration override passed to Show does not
        /// change it.
        /// </summary>
        [SerializeField, HideIf(nameof(useNormalizedInteractionEnableDelay))] private float interactionEnableFlatDelay = 0.25f;

        [Header("Sliding")]
        [SerializeField] private bool useSlidingAnimation;
        /// <summary>
        /// Added to the captured shown position to get the hidden position; the default starts the
        /// target 100 units to the left.
        /// </summary>
        [SerializeField] private Vector2 slideHiddenOffset = new Vector2(-100f, 0f);

        [Header("Fading")]
        [SerializeField] private bool useFadingAnimation;
        /// <summary>
        /// Alpha of the hidden state; the shown alpha passed to the fade is always 1.
        /// </summary>
        [SerializeField] private float hiddenAlpha;
        
        [Header("Scaling")]
        [SerializeField] private bool useScalingAnimation;
        /// <summary>
        /// Fraction of the original scale kept when hidden on the weighted axes: 1 keeps full size
        /// and 0 shrinks those axes to nothing.
        /// </summary>
        [SerializeField] private float hiddenScaleMultiplier;
        /// <summary>
        /// Per-axis weight of the shrink; an axis weighted 0 keeps its original size.
        /// </summary>
        [SerializeField] private Vector3 perAxisScaling = Vector3.one;

        private CanvasGroup targetCanvasGroup;

        /// <summary>
        /// Serialized together with initialized, so a pose that was captured and saved is kept
        /// instead of being taken again from wherever the target currently is.
        /// </summary>
        [SerializeField, HideInInspector] private Vector2 targetShownPosition;
        [SerializeField, HideInInspector] private Vector3 originalTargetScale;
        [SerializeField, HideInInspector] private bool initialized;

        /// <summary>
        /// Replaced by PrepareAnimations on every Show and Hide call; empty until the first one.
        /// </summary>
        private ITransitionAnimation[] entryAnimations = System.Array.Empty<ITransitionAnimation>();
        /// <summary>
        /// Null until the first Show or Hide call, which lets the first Show block input even
        /// though no Hide ran before it.
        /// </summary>
        private bool? shown;

        private Tween interactionsTween;
        private Tween delayedFinishTween;
        
        /// <summary>
        /// Holds the delayed calls created by Show so that OnDestroy can kill them.
        /// </summary>
        private readonly TweenTracker tweenTracker = new();

        public float ShowDuration => useAssymetricDurations ? showDuration : duration;
        public float HideDuration => useAssymetricDurations ? hideDuration : duration;

        private void Awake()
        {
            EnsureCanvasGroupPresent();
            // The pose read here is treated as the shown state for every later transition.
            if (initialized == false)
            {
                targetShownPosition = target.anchoredPosition;
                originalTargetScale = target.localScale;
                initialized = true;
            }
        }

        private void OnDestroy()
        {
            tweenTracker.KillTrackedTweens();
            foreach (ITransitionAnimation entryAnimation in entryAnimations)
            {
                entryAnimation.Stop();
            }
        }

        [Button(enabledMode: EButtonEnableMode.Playmode)]
        public void Show()
        {
            Show(null);
        }
        
        public void Show(System.Action onFinished)
        {
            Show(null, onFinished);
        }

        public void Show(float? durationOverride, System.Action onFinished)
        {
            // Already shown: the call returns at once and its callback is never invoked.
            if (shown == true)
            {
                return;
            }
            // On the very first call, input is blocked so the target cannot be clicked before the
            // enable delay below has passed.
            if (!shown.HasValue)
            {
                DisableInteractions();
            }

            // Cancels a callback still pending from an earlier Hide so it cannot fire after the
            // target is shown again.
            if (delayedFinishTween.IsActive())
            {
                delayedFinishTween.Kill();
            }

            float duration = durationOverride.HasValue ? durationOverride.Value : ShowDuration;
            // Stops the previous transitions and builds new ones that use the override as their
            // show duration.
            PrepareAnimations(durationOverride);
            System.Array.ForEach(entryAnimations, x => x.Show());

            // Example: with a duration of 0.5 and a normalized delay of 0.3, input returns after
            // 0.15 seconds; in flat mode it returns after interactionEnableFlatDelay whatever the
            // duration.
            var interactionEnableDelay = useNormalizedInteractionEnableDelay ? duration * interactionEnableNormalizedDelay : interactionEnableFlatDelay;
            interactionsTween = DOVirtual.DelayedCall(interactionEnableDelay, EnableInteractions)
                .SetUpdate(true);
            
            // The callback is timed by the duration alone, not by the completion of the individual
            // transitions.
            delayedFinishTween = DOVirtual.DelayedCall(duration, () => onFinished?.Invoke())
                .SetUpdate(true);
            
            tweenTracker.Register(interactionsTween, delayedFinishTween);
            
            shown = true;
        }

        /// <summary>
        /// Jumps straight to the shown pose and enables input immediately; no callback is taken.
        /// </summary>
        public void ShowInstant()
        {
            if (shown == true)
            {
                return;
            }

            if (delayedFinishTween.IsActive())
            {
                delayedFinishTween.Kill();
            }

            PrepareAnimations();
            System.Array.ForEach(entryAnimations, x => x.ShowInstant());
            
            EnableInteractions();
            
            shown = true;
        }

        [Button(enabledMode: EButtonEnableMode.Playmode)]
        public void Hide()
        {
            Hide(null);
        }
        
        public void Hide(System.Action onFinished)
        {
            // A shown value of null also passes this check, so Hide on a target never shown still
            // plays the hide transitions.
            if (shown == false)
            {
                return;
            }

            if (delayedFinishTween.IsActive())
            {
                delayedFinishTween.Kill();
            }

            // Cancels a pending input enable from Show, which could otherwise turn input back on
            // partway through the hide.
            if (interactionsTween.IsActive())
            {
                interactionsTween.Kill();
            }
            
            PrepareAnimations();
            System.Array.ForEach(entryAnimations, x => x.Revert());

            // Timed with HideDuration, even when the preceding Show used a duration override.
            delayedFinishTween = DOVirtual.DelayedCall(HideDuration, () => onFinished?.Invoke())
                .SetUpdate(true);
            
            // Input is cut off when the hide starts, not when it ends.
            DisableInteractions();
            
            shown = false;
        }

        public void HideInstant()
        {
            if (shown == false)
            {
                return;
            }

            if (delayedFinishTween.IsActive())
            {
                delayedFinishTween.Kill();
            }

            if (interactionsTween.IsActive())
            {
                interactionsTween.Kill();
            }
            
            PrepareAnimations();
            System.Array.ForEach(entryAnimations, x => x.RevertInstant());
            
            DisableInteractions();
            
            shown = false;
        }

        private void EnableInteractions()
        {
            EnsureCanvasGroupPresent();
            targetCanvasGroup.blocksRaycasts = true;
            targetCanvasGroup.interactable = true;
        }

        private void DisableInteractions()
        {
            EnsureCanvasGroupPresent();
            targetCanvasGroup.blocksRaycasts = false;
            targetCanvasGroup.interactable = false;
        }

        /// <summary>
        /// Only the show duration can be overridden; every transition receives HideDuration for its
        /// reverse direction.
        /// </summary>
        private void PrepareAnimations(float? showDurationOverride = null)
        {
            float duration = showDurationOverride.HasValue ? showDurationOverride.Value : ShowDuration;
            
            System.Array.ForEach(entryAnimations, x => x.Stop());
            
            List<ITransitionAnimation> transitionAnimations = new List<ITransitionAnimation>();
            if (useSlidingAnimation)
            {
                transitionAnimations.Add(new SlideTransitionAnimation(target, targetShownPosition + slideHiddenOffset, targetShownPosition, duration, HideDuration, ease));
            }

            if (useFadingAnimation)
            {
                // Fades the target's CanvasGroup between hiddenAlpha and full opacity; Awake has
                // already made sure that group exists.
                transitionAnimations.Add(new FadeTransitionAnimation(targetCanvasGroup, hiddenAlpha, 1f, duration, HideDuration, ease));
            }
            
            if (useScalingAnimation)
            {
                // Hidden scale = original - original * perAxisScaling * (1 -
                // hiddenScaleMultiplier). Example: original (1,1,1), perAxisScaling (1,0,1) and
                // multiplier 0.5 give a hidden scale of (0.5,1,0.5).
                transitionAnimations.Add(new ScaleTransitionAnimation(target, originalTargetScale - Vector3.Scale(originalTargetScale, perAxisScaling) * (1f - hiddenScaleMultiplier), originalTargetScale, duration, HideDuration, ease));
            }

            entryAnimations = transitionAnimations.ToArray();
        }

        /// <summary>
        /// Runs when the component is reset in the editor and makes this object's RectTransform the
        /// target if none is set.
        /// </summary>
        private void Reset()
        {
            if (target == null)
            {
                target = GetComponent<RectTransform>();
            }
        }

        /// <summary>
        /// Reuses the CanvasGroup on the target and adds one if it is missing, so input toggling
        /// and fading always have a group to act on.
        /// </summary>
        private void EnsureCanvasGroupPresent()
        {
            if (targetCanvasGroup == null)
            {
                targetCanvasGroup = target.GetComponent<CanvasGroup>();
            }

            if (targetCanvasGroup == null)
            {
                targetCanvasGroup = target.gameObject.AddComponent<CanvasGroup>();
            }
        }
    }
}
