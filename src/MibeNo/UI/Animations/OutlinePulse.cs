/*
 * Grows an Outline's effect distance to scale times its starting value and back, looping forever
 * on scaled time from Start; with scale 1.5, a distance of (1,-1) swings to (1.5,-1.5).
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MibeNo.UI.Animations
{
    public class OutlinePulse : MonoBehaviour
    {
        [SerializeField] private Outline outline;
        [SerializeField] private float pulseDuration = 1f;
        [SerializeField] private float scale = 1.5f;

        private void Start()
        {
            DOTween.To(() => outline.effectDistance, newDist => outline.effectDistance = newDist,
                    outline.effectDistance * scale, pulseDuration)
                .SetLoops(-1, LoopType.Yoyo);
        }
    }
}
