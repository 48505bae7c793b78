/*
 * Loops a SpriteRenderer's color between its starting color and a pulse color on scaled time,
 * beginning in Start. The tween reference doubles as the running flag: starting is skipped while
 * it is set, and stopping kills it, clears it and restores the color saved when the pulse began.
 * In play mode, inspector edits restart the pulse so new values take effect.
 */
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;

namespace MibeNo.UI.Animations
{
    public class ColorPulse : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private Color pulseColor = new Color(0, 0, 0, 0);
        [SerializeField] private float pulseDuration = 1f;

        private Color originalColor;
        private Tween pulseTween;

        private void Start()
        {
            StartPulseTween();
        }

        private void OnValidate()
        {
            if (Application.isPlaying == false)
            {
                return;
            }

            StopPulseTween();
            StartPulseTween();
        }

        [Button("Start", EButtonEnableMode.Playmode)]
        private void StartPulseTween()
        {
            if (pulseTween is not null)
            {
                return;
            }

            originalColor = spriteRenderer.color;
            // Each leg lasts half of pulseDuration, so one out-and-back cycle takes pulseDuration;
            // with 1 second, each fade takes 0.5 seconds. A loop count of -1 repeats forever.
            pulseTween = spriteRenderer.DOColor(pulseColor, pulseDuration / 2)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo);
        }

        [Button("Stop", EButtonEnableMode.Playmode)]
        private void StopPulseTween()
        {
            if (pulseTween is null)
            {
                return;
            }

            pulseTween.Kill();
            pulseTween = null;
            spriteRenderer.color = originalColor;
        }
        
        public void Enable(bool enable)
        {
            spriteRenderer.enabled = enable;
        }
    }
}
