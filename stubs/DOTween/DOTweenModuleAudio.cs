// Stand-in for DG.Tweening.DOTweenModuleAudio (DOTween's audio module): fading and pitching an
// AudioSource and tweening an AudioMixer's exposed parameter. Each tween's target is the object it
// was called on.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Audio;

namespace DG.Tweening
{
    public static class DOTweenModuleAudio
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
        {
            return DOTween.To(() => target.volume, x => target.volume = x, Mathf.Clamp01(endValue), duration).SetTarget(target);
        }

        public static TweenerCore<float, float, FloatOptions> DOPitch(this AudioSource target, float endValue, float duration)
        {
            return DOTween.To(() => target.pitch, x => target.pitch = x, endValue, duration).SetTarget(target);
        }

        // Tweens the mixer's exposed parameter floatName; one never set starts from 0.
        public static TweenerCore<float, float, FloatOptions> DOSetFloat(this AudioMixer target, string floatName, float endValue, float duration)
        {
            return DOTween.To(() =>
            {
                target.GetFloat(floatName, out var current);
                return current;
            }, x => target.SetFloat(floatName, x), endValue, duration).SetTarget(target);
        }
    }
}
