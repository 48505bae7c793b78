/*
 * Adds DOTween helpers that tween a decal projector's fade factor, or a clamped volume parameter's
 * value, to a target over a duration by reading and writing it through getter and setter lambdas.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public static class CustomDOTweenExtensions
{
    public static Tween DoFade(this DecalProjector decal, float opacity, float duration)
    {
        return DOTween.To(() => decal.fadeFactor, (newVal) => decal.fadeFactor = newVal,
            opacity, duration);
    }
    
    public static Tween DoTransition(this ClampedFloatParameter clampedFloatParameter, float value, float duration)
    {
        return DOTween.To(() => clampedFloatParameter.value, (newVal) => clampedFloatParameter.value = newVal,
            value, duration);
    }
}
