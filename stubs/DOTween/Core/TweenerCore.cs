// Stand-in for DG.Tweening.Core.TweenerCore (DOTween): a tweener that reads its target through a
// getter, writes it through a setter, and lets a plugin work out the value between its start
// value (read from the target when the tween first runs) and its end value.
using DG.Tweening.Plugins;
using UnityEngine;

namespace DG.Tweening.Core
{
    public sealed class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal readonly DOGetter<T1> getter;
        internal readonly DOSetter<T1> setter;
        internal readonly ABSTweenPlugin<T1, T2, TPlugOptions> plugin;
        internal readonly float duration;
        internal T2 startValue;
        internal T2 endValue;
        internal TPlugOptions plugOptions;
        private bool hasFixedStart;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, ABSTweenPlugin<T1, T2, TPlugOptions> plugin)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Mathf.Max(0f, duration);
            this.plugin = plugin;
        }

        internal override float CycleDuration => duration;

        internal override void Startup()
        {
            if (!hasFixedStart)
            {
                startValue = plugin.ConvertToStartValue(getter());
            }
        }

        internal override void ApplyCycle(float from, float to, bool fresh, bool fireCallbacks)
        {
            var t = duration > 0f ? Mathf.Clamp01(to / duration) : 1f;
            Apply(EaseFunctions.Evaluate(easeType, customEase, t));
        }

        internal override void RewindValues() => Apply(0f);

        // From: the target's current value becomes the end, fromValue the start, and the target
        // jumps to the start at once.
        internal void SetFrom(T2 fromValue)
        {
            endValue = plugin.ConvertToStartValue(getter());
            startValue = fromValue;
            hasFixedStart = true;
            Apply(0f);
        }

        private void Apply(float easedProgress)
        {
            setter(plugin.Evaluate(ref plugOptions, startValue, endValue, easedProgress, getter()));
        }
    }
}
