/*
 * Changes effects on the Volume profile fetched in Awake. The vignette is tweened with DOTween or
 * set instantly, and chromatic aberration is set directly. Post exposure and saturation are set on
 * a ColorAdjustments override, which is added to the profile if missing. The vignette tweens are
 * kept so that any new vignette change first kills the ones still running.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

[RequireComponent(typeof(Volume))]
public class PostProcessingController : MonoBehaviour
{
    VolumeProfile volumeProfile;

    void Awake()
    {
        volumeProfile = GetComponent<Volume>().profile;
    }

    Tween[] vignetteTweens = new Tween[0];

    public void ChangeVignette(float intensity, float smoothness, float duration)
    {
        // Killing running tweens first stops an earlier transition from fighting the new one over
        // the same parameters.
        KillTweensIfActive(vignetteTweens);
                
        // The TryGet result is not checked, so the profile must already contain a Vignette.
        // ColorAdjustments is the only override these methods add.
        volumeProfile.TryGet(out Vignette vignette);
        Tween intensityTween = vignette.intensity.DoTransition(intensity, duration).SetEase(Ease.InOutSine);
        Tween smoothnessTween = vignette.smoothness.DoTransition(smoothness, duration).SetEase(Ease.InOutSine);
        vignetteTweens = new Tween[] { intensityTween, smoothnessTween };
    }
    
    public void ChangeVignetteInstant(float intensity, float smoothness)
    {
        // The running tweens are killed so they cannot overwrite the instant values on later
        // frames.
        KillTweensIfActive(vignetteTweens);
                
        volumeProfile.TryGet(out Vignette vignette);
        vignette.intensity.value = intensity;
        vignette.smoothness.value = smoothness;
    }

    public void ChangeChromaticAberration(float intensity)
    {
        // The profile must already contain a ChromaticAberration override, since it is neither
        // checked nor added.
        volumeProfile.TryGet(out ChromaticAberration chromaticAberration);
        chromaticAberration.intensity.value = intensity;
    }
    
    public void SetPostExposure(float intensity)
    {
        volumeProfile.TryGet(out ColorAdjustments colorAdjustments);
        if (colorAdjustments == null)
        {
            colorAdjustments = volumeProfile.Add<ColorAdjustments>();
        }
        // overrideState must be true, or the volume system ignores this parameter's value when
        // blending.
        colorAdjustments.postExposure.overrideState = true;
        colorAdjustments.postExposure.value = intensity;
    }
    
    public void SetSaturation(float intensity)
    {
        volumeProfile.TryGet(out ColorAdjustments colorAdjustments);
        if (colorAdjustments == null)
        {
            colorAdjustments = volumeProfile.Add<ColorAdjustments>();
        }
        colorAdjustments.saturation.overrideState = true;
        colorAdjustments.saturation.value = intensity;
    }
    
    /// <summary>
    /// IsActive is false for tweens that are killed or finished. The initial empty array makes the
    /// first call a no-op.
    /// </summary>
    void KillTweensIfActive(Tween[] tweens)
    {
        foreach (Tween tween in tweens)
        {
            if (tween.IsActive())
                tween.Kill();
        }
    }
}
