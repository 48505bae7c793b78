// Stand-in for DG.Tweening.TweenSettingsExtensions (DOTween): the chained settings of tweens
// (target, loops, ease, update clock, callbacks), building sequences, and From.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Chained setters that write a field of the tween and return the same tween, doing nothing
    /// when it is null; Append, AppendInterval and AppendCallback pass on to the sequence, and From
    /// hands the start value to the tweener. Unlike DOTween, which leaves a killed tween unchanged,
    /// these setters also change a tween that has already been killed.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null)
            {
                t.target = target;
            }
            return t;
        }

        // loops: how many cycles, -1 for endless.
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null)
            {
                t.loops = loops == 0 ? 1 : loops < 0 ? -1 : loops;
            }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null)
            {
                t.SetLoops(loops);
                t.loopType = loopType;
            }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
            {
                t.easeType = ease;
                t.customEase = null;
            }
            return t;
        }

        // The curve, over 0..1, gives the eased progress.
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t != null)
            {
                t.customEase = animCurve;
            }
            return t;
        }

        // isIndependentUpdate: run in unscaled time, unaffected by Time.timeScale.
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null)
            {
                t.isIndependentUpdate = isIndependentUpdate;
            }
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (t != null)
            {
                t.updateType = updateType;
                t.isIndependentUpdate = isIndependentUpdate;
            }
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onUpdate = action;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onComplete = action;
            }
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
            {
                t.onKill = action;
            }
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s?.AddTween(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s?.AddInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s?.AddCallback(callback);
            return s;
        }

        // Runs from the given end value to the target's current value.
        public static TweenerCore<T1, T2, TPlugOptions> From<T1, T2, TPlugOptions>(this TweenerCore<T1, T2, TPlugOptions> t)
            where TPlugOptions : struct
        {
            t?.SetFrom(t.endValue);
            return t;
        }

        // Runs from fromValue to the target's current value.
        public static TweenerCore<T1, T2, TPlugOptions> From<T1, T2, TPlugOptions>(this TweenerCore<T1, T2, TPlugOptions> t, T2 fromValue)
            where TPlugOptions : struct
        {
            t?.SetFrom(fromValue);
            return t;
        }

        // Runs from fromValue on every axis to the target's current value.
        public static TweenerCore<Vector3, Vector3, VectorOptions> From(this TweenerCore<Vector3, Vector3, VectorOptions> t, float fromValue)
        {
            t?.SetFrom(new Vector3(fromValue, fromValue, fromValue));
            return t;
        }
    }
}
