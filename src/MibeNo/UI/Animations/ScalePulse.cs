/*
 * Scales this transform toward a target scale and back on unscaled time, with each leg lasting
 * half of pulseDuration. The pulse either loops forever from Start or runs once for each Pulse
 * call.
 */
using DG.Tweening;
using UnityEngine;

namespace MibeNo.UI.Animations
{
    public class ScalePulse : MonoBehaviour
    {
        [SerializeField] private float pulseDuration = 1f;
        [SerializeField] private Vector2 scale = Vector2.one * 1.1f;
        [SerializeField] private Ease ease = Ease.InOutSine;
        [SerializeField] private bool loopOnStart = true;
        
        private void Start()
        {
            if (loopOnStart)
            {
                transform.DOScale(scale, pulseDuration / 2)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetEase(ease)
                    .SetUpdate(true);
            }
        }

        public void Pulse()
        {
            // Starting from unit scale means the two yoyo loops, out and back, end at (1,1,1).
            transform.localScale = Vector3.one;
            transform.DOScale(scale, pulseDuration / 2)
                .SetLoops(2, LoopType.Yoyo)
                .SetEase(ease)
                .SetUpdate(true);
        }
    }
}
