// Stand-in for DOTween's tween manager: the root tweens, advanced each frame by DOTweenComponent
// with Time.deltaTime, or Time.unscaledDeltaTime for independent-update tweens. A tween runs from
// the frame after the one it was made in. A tween whose target object has been destroyed is
// killed, and one whose update throws is logged and killed, as DOTween's safe mode does.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        private static readonly List<Tween> Tweens = new List<Tween>();
        private static DOTweenComponent component;

        internal static void Register(Tween tween)
        {
            if (component == null)
            {
                var host = new GameObject("[DOTween]");
                component = host.AddComponent<DOTweenComponent>();
                Object.DontDestroyOnLoad(host);
            }
            tween.creationFrame = Time.frameCount;
            Tweens.Add(tween);
        }

        internal static void Unregister(Tween tween) => Tweens.Remove(tween);

        internal static void Update(UpdateType updateType)
        {
            foreach (var tween in Tweens.ToArray())
            {
                if (!tween.active || tween.updateType != updateType || tween.creationFrame == Time.frameCount)
                {
                    continue;
                }
                if (tween.target is Object targetObject && targetObject == null)
                {
                    tween.DoKill();
                    continue;
                }
                var deltaTime = tween.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                try
                {
                    tween.Update(deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    tween.DoKill();
                }
            }
        }

        // Kills the root tweens whose target (or, for strings and other plain values, id) is the
        // given one, completing them first if asked; answers how many.
        internal static int KillByTarget(object target, bool complete)
        {
            var count = 0;
            foreach (var tween in Tweens.ToArray())
            {
                if (!tween.active || !IsTarget(tween.target, target))
                {
                    continue;
                }
                if (complete)
                {
                    tween.DoComplete(true);
                }
                tween.DoKill();
                count++;
            }
            return count;
        }

        // The world went away (EngineLoop.Reset): its tweens go with it, without callbacks. The next
        // tween makes a new component.
        internal static void ComponentDestroyed(DOTweenComponent destroyed)
        {
            if (!ReferenceEquals(destroyed, component))
            {
                return;
            }
            component = null;
            foreach (var tween in Tweens)
            {
                tween.active = false;
                tween.isPlaying = false;
            }
            Tweens.Clear();
        }

        private static bool IsTarget(object tweenTarget, object target)
        {
            if (tweenTarget is Object || target is Object)
            {
                return ReferenceEquals(tweenTarget, target);
            }
            return tweenTarget != null && tweenTarget.Equals(target);
        }
    }
}
