/*
 * Drives an enemy's visual feedback. A ProPixelizerFX built from the model in SetModel handles
 * flashes, fades, the overlay and outline colors. Fade-out particles, the shadow decal, sequence
 * warnings and a ground pulse spawner are handled alongside it. SetModel must run before the
 * members that use proPixelizerFX without a null check, and InitializeFadeOutParticles must run
 * before FadeOut. The ground indicators stay visible only while no hide request is registered.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using MibeNo.Audio;

public class EnemyFX : MonoBehaviour, IProPixelizerModel
{
    public ProPixelizerFX ProPixelizerFX => proPixelizerFX;
    public BloodDripSpawner BloodDripSpawner => bloodDripSpawner;
    public BloodSplashSpawner BloodSplashSpawner => bloodSplashSpawner;

    [SerializeField] private DecalProjector shadowProjector;
    [SerializeField] private ParticleSystem fadeOutParticlesTemplate;
    [SerializeField] private ParticleSystem fadeOutParticlesTemplateBlue;
    [SerializeField] private SoundEffect sequenceWarningSound;
    [SerializeField] private SequenceWarningIndicator sequenceWarningIndicatorPrefab;
    [SerializeField] private PulseDecalsSpawner pulseSpawner;
    [SerializeField] private BloodDripSpawner bloodDripSpawner;
    [SerializeField] private BloodSplashSpawner bloodSplashSpawner;
    [SerializeField] private float flashTime = 0.25f;

    private ProPixelizerFX proPixelizerFX;
    private CharacterFadeOutParticlesFX fadeOutParticlesFX;
    private GameplayUI gameplayUI;
    private TweenTracker tweenTracker = new TweenTracker();

    /// <summary>
    /// Holds the objects currently asking to hide the pulse spawner; since this is a set,
    /// registering the same object twice counts once and a single unregister clears it.
    /// </summary>
    private HashSet<object> groundIndicatorsHideRequests = new HashSet<object>();

    private void Awake()
    {
        gameplayUI = Singleton<GameplayManager>.GetInstance().GameplayUI;
    }

    private void OnDestroy()
    {
        // Kills tweens started here; the null-conditional calls cover objects that were never
        // given a model or fade-out particles.
        tweenTracker.KillTrackedTweens();
        fadeOutParticlesFX?.CleanUp();
        proPixelizerFX?.Dispose();
    }

    public void SetModel(GameObject model)
    {
        proPixelizerFX = new ProPixelizerFX(model);

        foreach (var material in proPixelizerFX.Materials)
        {
            material.SetOutlineID(11);
        }
    }

    public void MakeInvisible()
    {
        proPixelizerFX.MakeInvisible();
    }

    public void FadeIn(float duration)
    {
        proPixelizerFX?.FadeIn(duration);
    }

    public void FadeOut(float duration)
    {
        proPixelizerFX?.FadeOut(duration);

        // Fades the shadow decal's fadeFactor to 0 over the same duration with an OutQuad ease;
        // the tween is tracked so OnDestroy can kill it.
        var tween = DOTween.To(
            () => this.shadowProjector.fadeFactor,
            (float newVal) => { this.shadowProjector.fadeFactor = newVal; },
            0,
            duration
        ).SetEase(Ease.OutQuad);

        tweenTracker.Register(tween);
        fadeOutParticlesFX.FadeOut(duration);
    }

    public void Flash()
    {
        proPixelizerFX.FlashSharp(0.8f, this.flashTime);
    }

    public void SetOverlayColor(Color color)
    {
        proPixelizerFX.SetOverlayColor(color);
    }

    public void InitializeFadeOutParticles(CharacterModel model, bool useBlue = false)
    {
        var templateParticles = useBlue ? fadeOutParticlesTemplateBlue : fadeOutParticlesTemplate;

        this.fadeOutParticlesFX = CharacterFadeOutParticlesFX.Create(templateParticles.transform.parent, templateParticles.GetComponent<FadeOutParticles>(), model.MeshRenderers);
        // Both templates are deactivated whichever one was copied, leaving only the created
        // fade-out particles.
        fadeOutParticlesTemplate.gameObject.SetActive(false);
        this.fadeOutParticlesTemplateBlue.gameObject.SetActive(false);
    }

    public void ShowSequenceWarning()
    {
        sequenceWarningSound.Play();
        proPixelizerFX.SetOutlineColor(Color.red);
        var indicator = Instantiate(this.sequenceWarningIndicatorPrefab, gameplayUI.WarningIndicatorsRect);
        indicator.Init(this.transform);
        // The indicator, placed under the UI's warning rect and tied to this transform, is
        // destroyed after 1 second, while the red outline stays until HideSequenceWarning.
        Destroy(indicator.gameObject, 1f);
    }

    public void HideSequenceWarning()
    {
        proPixelizerFX.SetOutlineColor(Color.clear);
    }

    public void HidePulseSpawner()
    {
        // Uses this object as its own request key, and nothing in this class removes that key.
        this.groundIndicatorsHideRequests.Add(this);
        UpdateGroundIndicators();
    }

    public void SetShadowProjector(DecalProjector shadowProjector)
    {
        if (this.shadowProjector != null)
        {
            // The previous projector is deactivated before it is replaced.
            this.shadowProjector.gameObject.SetActive(false);
        }

        this.shadowProjector = shadowProjector;
    }

    public void RegisterGroundIndicatorsHideRequest(object request)
    {
        this.groundIndicatorsHideRequests.Add(request);
        UpdateGroundIndicators();
    }

    public void UnregisterGroundIndicatorsHideRequest(object request)
    {
        this.groundIndicatorsHideRequests.Remove(request);
        UpdateGroundIndicators();
    }

    private void UpdateGroundIndicators()
    {
        // For example, with two requests registered and one removed, the spawner stays hidden; it
        // comes back only when the set is empty.
        this.pulseSpawner.gameObject.SetActive(this.groundIndicatorsHideRequests.Count == 0);
    }
}
