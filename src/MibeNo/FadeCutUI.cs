/*
 * Plays a full-screen cover transition by tweening a CanvasGroup's alpha, with a localized message
 * shown on it. ShowTransition builds one DOTween sequence: cover, pause, a middle callback, then
 * either uncover or fade only the text, and finally a finish callback. A new transition kills any
 * running one, so only one sequence drives the alpha at a time.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace MibeNo
{
    public class FadeCutUI : MonoBehaviour
    {
        [SerializeField] private Image background;
        [SerializeField] private TMPro.TextMeshProUGUI text;
        [SerializeField] private CanvasGroup canvasGroup;

        private bool? covered = null;
        private Tween currentSequence;
        private float textAlpha;

        private void Awake()
        {
            // The overlay never catches clicks, even when it is fully covering.
            canvasGroup.blocksRaycasts = false;
            // Keeps the authored text alpha so that each transition can restore it after a
            // text-only fade has taken it to zero.
            textAlpha = text.alpha;
        }

        private void Start()
        {
            // Start only hides the overlay when covered is still unset.
            if (covered == null)
            {
                covered = false;
                SetHideProgress(0);
            }
        }

        private void OnDestroy()
        {
            if (currentSequence.IsActive())
            {
                currentSequence.Kill();
            }
        }

        public void ShowTransition(float halfTime, float pauseTime, Ease inEase, Ease outEase, LocalizedString message, Action onMiddleReached = null, Action onFinished = null, bool fadeOutOnlyMessage = false)
        {
            if (currentSequence.IsActive())
            {
                currentSequence.Kill();
            }

            // Clearing the text first, then setting the string reference, makes the localize
            // component fill in the new message.
            text.text = "";
            text.alpha = textAlpha;
            text.GetComponent<LocalizeStringEvent>().StringReference = message;

            Sequence sequence = DOTween.Sequence();
            sequence.Append(DoCover(halfTime, inEase));
            sequence.AppendInterval(pauseTime);

            // The callback runs after the cover and the pause, so the whole run lasts 2 × halfTime
            // + pauseTime. For example, 0.5 s halves and a 1 s pause give 2 s.
            sequence.AppendCallback(() => onMiddleReached?.Invoke());
            if (fadeOutOnlyMessage)
            {
                // Only the message fades here, so the background stays fully covering after the
                // finish callback.
                sequence.Append(text.DOFade(0.0f, halfTime).SetEase(outEase));
            }
            else
            {
                sequence.Append(DoUncover(halfTime, outEase));
            }
            sequence.AppendCallback(() => onFinished?.Invoke());

            sequence.Play();
            currentSequence = sequence;
        }

        private Tween DoCover(float duration, Ease ease)
        {
            // A captured local is tweened from 0 to 1, and OnUpdate copies it into the alpha each
            // tween step, with the ease applied.
            float progress = 0.0f;
            return DOTween.To(
                getter: () => progress,
                setter: (float newVal) => progress = newVal,
                endValue: 1.0f,
                duration: duration
                ).SetEase(ease).OnUpdate(() => SetHideProgress(progress));
        }

        private Tween DoUncover(float duration, Ease ease)
        {
            // This is the mirror of DoCover, running from 1 down to 0.
            float progress = 1.0f;
            return DOTween.To(
                getter: () => progress,
                setter: (float newVal) => progress = newVal,
                endValue: 0.0f,
                duration: duration
                ).SetEase(ease).OnUpdate(() => SetHideProgress(progress));
        }

        private void SetHideProgress(float progress)
        {
            canvasGroup.alpha = progress;
        }
    }
}
