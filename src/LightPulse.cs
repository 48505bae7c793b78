/*
 * Pulses a light and an optional ray mesh on the beat. On each qualifying beat it raises the
 * light's exposure and intensity, and the ray's tint alpha, by set amounts, then tweens them back
 * to their starting values over one beat. Running tweens are killed before a new pulse starts and
 * when the object is destroyed, so pulses do not stack.
 */
using NaughtyAttributes;
using UnityEngine;
using DG.Tweening;
using Unity.VisualScripting;

public class LightPulse : BeatBasedFX
{
    [SerializeField] Light light;
    [SerializeField] SkinnedMeshRenderer ray;
    [SerializeField] float intensity;
    [SerializeField] float rayIntensity;

    [Space]
    [SerializeField] float exposure = 1f;

    [Header("Timing")]
    [SerializeField] int beatSpacing = 1;
    [SerializeField] int beatOffset;

    [Space]
    [SerializeField, HideInInspector] bool initialized;
    [SerializeField, HideInInspector] float originalLightIntensity;
    [SerializeField, HideInInspector] Color originalRayColor;

    private TweenTracker tweenTracker = new TweenTracker();
    private CustomLightData customLightdata;
    private int beat = 0;

    private void Awake()
    {
        if (light != null)
        {
            customLightdata = light.GetOrAddComponent<CustomLightData>();
        }

        if (!initialized)
        {
            initialized = true;

            if (light != null)
            {
                originalLightIntensity = light.intensity;
            }
            if (ray != null)
            {
                originalRayColor = ray.material.GetColor("_TintColor");
            }
        }
    }

    private void OnValidate()
    {
        // A spacing of at least 1 keeps the modulo in OnBeatAction from dividing by zero.
        beatSpacing = Mathf.Max(1, beatSpacing);
        beatOffset = Mathf.Max(0, beatOffset);
    }

    private void Reset()
    {
        if (light == null)
        {
            light = GetComponent<Light>();
        }
    }

    protected override void OnBeatAction()
    {
        // Fires when beat plus offset is a multiple of the spacing; with spacing 3 and offset 1
        // that is beats 2, 5, 8 and so on, counting from 0.
        if ((beat + beatOffset) % beatSpacing == 0)
        {
            tweenTracker.KillTrackedTweens();

            if (light != null)
            {
                // Exposure jumps to the set value and fades to 0, while intensity jumps by the
                // added amount and eases back to the recorded original.
                customLightdata.SetExposure(exposure);
                var exposureTween = DOTween.To(() => customLightdata.Exposure, customLightdata.SetExposure, 0f, BeatSystem.SecondsPerBeat);
                light.intensity = originalLightIntensity + intensity;
                var lightageTween = light.DOIntensity(originalLightIntensity, BeatSystem.SecondsPerBeat).SetEase(Ease.OutSine);
                tweenTracker.Register(new Tween[] { exposureTween, lightageTween });
            }
            if (ray != null)
            {
                ray.material.SetColor("_TintColor", originalRayColor.WithA(originalRayColor.a + rayIntensity));
                var rayAlphaTween = DOTween.To(() => ray.material.GetColor("_TintColor"), (Color newVal) => ray.material.SetColor("_TintColor", newVal), originalRayColor, BeatSystem.SecondsPerBeat);
                tweenTracker.Register(rayAlphaTween);
            }
        }

        beat++;
    }

    protected override void OnStartAction()
    {
    }

    protected override void OnDestroyAction()
    {
        tweenTracker.KillTrackedTweens();
    }
}
