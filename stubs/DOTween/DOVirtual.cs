// Stand-in for DG.Tweening.DOVirtual (DOTween): tweens with no target of their own: a delayed
// call, a float handed to a callback, and the eased value of an ease at a given progress.
using UnityEngine;

namespace DG.Tweening
{
    public static class DOVirtual
    {
        // Calls callback after delay seconds, by default in unscaled time. The callback is the
        // tween's OnComplete, so a later OnComplete takes its place.
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var sequence = new Sequence();
            sequence.AddInterval(delay);
            sequence.onComplete = callback;
            sequence.isIndependentUpdate = ignoreTimeScale;
            return sequence;
        }

        // Tweens a float from from to to, handing each value to onVirtualUpdate.
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            var value = from;
            return DOTween.To(() => value, newValue =>
            {
                value = newValue;
                onVirtualUpdate?.Invoke(newValue);
            }, to, duration);
        }

        // The value between from and to at lifetimePercentage (0..1) of the way, eased.
        public static float EasedValue(float from, float to, float lifetimePercentage, Ease easeType)
        {
            return from + (to - from) * EaseFunctions.Evaluate(easeType, null, lifetimePercentage);
        }
    }
}
