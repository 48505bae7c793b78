/*
 * Emit plays the particle system and restarts the configured animator state from time 0 on the
 * base layer. Stop halts emission and clears the particles, children included, and leaves the
 * animator untouched.
 */
using UnityEngine;

public class SlashGenerationUniversalEmitter : MonoBehaviour, ISlashGenerationEmitter
{
    [SerializeField] private ParticleSystem mainParticleSystem;

    [SerializeField] private Animator animator;
    [SerializeField] private string animatorState;

    public string Name => name;

    public void Emit()
    {
        mainParticleSystem.Play();
        animator.Play(animatorState, animator.GetLayerIndex("Base Layer"), 0f);
    }

    public void Stop()
    {
        mainParticleSystem.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
}
