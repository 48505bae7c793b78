/*
 * Plays the particle effect through its CustomUpdateParticles component when a hit result lists at
 * least one target; an empty list plays nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserEffectOnHit : MonoBehaviour, IAttackHitResult
{
    [SerializeField] new ParticleSystem particleSystem;

    public void OnHitResult(IReadOnlyList<TargetHit> hitTargets, bool useHitFX)
    {
        if (hitTargets.Count > 0)
        {
            particleSystem.GetComponent<CustomUpdateParticles>().Play();
        }
    }
}
