/*
 * Plays a posture-break effect: a sound, chromatic aberration and desaturation that tween back to
 * zero, and an SFX low-pass cutoff that sweeps back up.
 */
using DG.Tweening;
using MibeNo.Audio;
using UnityEngine;
using UnityEngine.Audio;

public class PostureBreakEffects : MonoBehaviour
{
    [SerializeField] private AudioMixerGroup postureBreakLowPassMixerGroup;
    [SerializeField] private SoundEffect triggerSound;

    public void Trigger()
    {
        Camera cam = Camera.main;
        PostProcessingController postProcessingController = cam.GetComponent<PostProcessingController>();

        float chromaticAberrationIntensity = 1;
        // Scaled by the flashing setting. At 0.5 the saturation starts at -25 and moves linearly
        // to 0 over 0.35 seconds.
        float saturationIntensity = -50 * GlobalSettings.FlashingIntensity;

        // The setters capture these locals and pass each new value to the post-processing
        // controller.
        DOTween.To(() => chromaticAberrationIntensity, (newVal) => { chromaticAberrationIntensity = newVal; postProcessingController.ChangeChromaticAberration(chromaticAberrationIntensity); }, 0f, 0.5f).SetEase(Ease.InQuad);
        DOTween.To(() => saturationIntensity, (newVal) => { saturationIntensity = newVal; postProcessingController.SetSaturation(saturationIntensity); }, 0f, 0.35f).SetEase(Ease.Linear);

        triggerSound.Play();
        // The cutoff is set to 3000 first, so the 0.4 second tween to 22000 always starts from
        // that value.
        postureBreakLowPassMixerGroup.audioMixer.SetFloat("SFXLowPassCutoffFreq", 3000);
        postureBreakLowPassMixerGroup.audioMixer.DOSetFloat("SFXLowPassCutoffFreq", 22000f, 0.4f).SetEase(Ease.InCubic);
    }
}
