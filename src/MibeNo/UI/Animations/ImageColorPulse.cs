/*
 * Loops a UI Image's color between its starting color and a pulse color on unscaled time, so it
 * keeps pulsing while Time.timeScale is zero. The tween field is the running flag: starting is
 * skipped while it is set, and stopping kills it, clears it and restores the color saved when the
 * pulse began. In play mode, inspector edits restart the pulse with the new values.
 */
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace MibeNo.UI.Animations
{
    public class ImageColorPulse : MonoBehaviour
    {
        [SerializeField] private Image image;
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

            originalColor = image.color;
            // Each leg lasts pulseDuration / 2, so one full out-and-back cycle lasts
            // pulseDuration.
            pulseTween = image.DOColor(pulseColor, pulseDuration / 2)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo)
                .SetUpdate(true);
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
            image.color = originalColor;
        }
        
        public void Enable(bool enable)
        {
            image.enabled = enable;
        }
    }
}
