// Stand-in for DOTween's ease equations: the standard curves for the eases of the Ease enum, and
// an AnimationCurve as a custom ease.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Gives curves only for the few eases of this stub's Ease enum and for an AnimationCurve, and
    /// throws on any other Ease value, whereas DOTween also evaluates many more eases, among them
    /// the elastic, bounce and back ones.
    /// </summary>
    internal static class EaseFunctions
    {
        internal const Ease DefaultEase = Ease.OutQuad;

        // The eased progress for the linear progress t in [0, 1].
        internal static float Evaluate(Ease ease, AnimationCurve customCurve, float t)
        {
            if (customCurve != null)
            {
                return customCurve.Evaluate(t);
            }
            const float halfPi = Mathf.PI / 2f;
            switch (ease)
            {
                case Ease.Unset:
                    return Evaluate(DefaultEase, null, t);
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - Mathf.Cos(t * halfPi);
                case Ease.OutSine:
                    return Mathf.Sin(t * halfPi);
                case Ease.InOutSine:
                    return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return 1f - (1f - t) * (1f - t);
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    return 1f - Pow(1f - t, 3);
                case Ease.InOutCubic:
                    return t < 0.5f ? 4f * t * t * t : 1f - Pow(-2f * t + 2f, 3) / 2f;
                case Ease.OutQuart:
                    return 1f - Pow(1f - t, 4);
                case Ease.OutExpo:
                    return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10f * t);
                case Ease.OutCirc:
                    return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
                default:
                    throw new ArgumentOutOfRangeException(nameof(ease), ease, "This ease is not one the stand-in knows.");
            }
        }

        private static float Pow(float value, int power)
        {
            var result = 1f;
            for (var i = 0; i < power; i++)
            {
                result *= value;
            }
            return result;
        }
    }
}
