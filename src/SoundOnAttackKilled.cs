/*
 * Plays the kill sound once per hit result when at least one hit target was killed; an empty list
 * plays nothing.
 */
using System.Collections.Generic;
using System.Linq;
using MibeNo.Audio;
using UnityEngine;

public class SoundOnAttackKilled : MonoBehaviour, IAttackHitResult
{
    [SerializeField] private SoundEffect killSound;

    public void OnHitResult(IReadOnlyList<TargetHit> hitTargets, bool useHitFX)
    {
        if (hitTargets.Any(x => x.Killed))
        {
            killSound.Play();
        }
    }
}
