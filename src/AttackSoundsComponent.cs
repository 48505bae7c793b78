/*
 * Plays the swing sound on every hit result, including empty ones. The hit sound plays only when
 * hit effects are on and at least one target did not respond correctly.
 */
using System.Collections.Generic;
using System.Linq;
using MibeNo.Audio;
using UnityEngine;

public class AttackSoundsComponent : MonoBehaviour, IAttackHitResult
{
    [SerializeField]
    private SoundEffect swingSoundEffect;

    [SerializeField]
    private SoundEffect hitSoundEffect;

    public void OnHitResult(IReadOnlyList<TargetHit> hitTargets, bool useHitFX)
    {
        if (swingSoundEffect != null)
        {
            swingSoundEffect.Play();
        }
        if (useHitFX && hitSoundEffect != null)
        {
            if (hitTargets.Count(x => !x.CorrectResponse) > 0)
            {
                hitSoundEffect.Play();
            }
        }
    }
}
