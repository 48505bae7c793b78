/*
 * Creates one fade-out particle system per skinned mesh of a character and parented under a given
 * transform. Create builds all of them at once. FadeOut starts every system and schedules each one
 * to stop after the fade duration. CleanUp kills any stops still pending.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class CharacterFadeOutParticlesFX
{
    private List<FadeOutParticles> fadeOutParticleSystems = new List<FadeOutParticles>();

    private TweenTracker tweenTracker = new TweenTracker();

    private CharacterFadeOutParticlesFX(Transform particlesParent, FadeOutParticles fadeOutParticlesPrefab, SkinnedMeshRenderer[] skinnedMeshRenderers)
    {
        // An empty renderer array produces no particle systems, so FadeOut then does nothing.
        foreach (var skinnedMeshRenderer in skinnedMeshRenderers)
        {
            var newFadeOutParticles = Object.Instantiate(fadeOutParticlesPrefab, particlesParent);
            newFadeOutParticles.Attach(skinnedMeshRenderer);
            fadeOutParticleSystems.Add(newFadeOutParticles);
        }
    }

    public static CharacterFadeOutParticlesFX Create(Transform particlesParent, FadeOutParticles fadeOutParticlesPrefab, SkinnedMeshRenderer[] skinnedMeshRenderers)
    {
        return new CharacterFadeOutParticlesFX(particlesParent, fadeOutParticlesPrefab, skinnedMeshRenderers);
    }

    /// <summary>
    /// Every mesh emits while the character fades, and stops emitting once the fade is over.
    /// </summary>
    public void FadeOut(float duration)
    {
        foreach (var fadeOutParticles in fadeOutParticleSystems)
        {
            fadeOutParticles.Play();
            // Each stop is tracked so CleanUp can cancel it. Calling FadeOut again schedules extra
            // stops on top of the earlier ones.
            tweenTracker.Register(DOVirtual.DelayedCall(duration, () => fadeOutParticles.ParticleSystem.Stop()));
        }
    }

    public void CleanUp()
    {
        tweenTracker.KillTrackedTweens();
    }
}
