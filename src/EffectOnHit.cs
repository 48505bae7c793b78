/*
 * Spawns a particle effect at each hit target that meets the kill condition, oriented along the
 * horizontal line from this object to the target. Each effect gets random jitter in position,
 * rotation and scale. Every spawned system destroys itself when it stops, and while time is paused
 * it runs on unscaled time so it still plays.
 */
using System.Collections.Generic;
using MibeNo.Utility;
using UnityEngine;
using Utility;

public class EffectOnHit : MonoBehaviour, IAttackHitResult
{
    [SerializeField] private ActivateCondition condition;
    [SerializeField] private GameObject effectPrefab;
    [SerializeField] private Vector3 angleOffset;

    [SerializeField] private float angleRandomization = 10f;
    [SerializeField] private float distanceOffset;
    [SerializeField] private float positionRandomization = 0.1f;
    [SerializeField] private Vector2 positionOffset = Vector2.zero;
    [SerializeField] [MinMaxRange(0f, 2f)] private RangedFloat scaleRange = new RangedFloat { minValue = 1f, maxValue = 1f };

    private enum ActivateCondition
    {
        Always,
        OnlyKill,
        OnlyNonKill
    }

    public void OnHitResult(IReadOnlyList<TargetHit> hitTargets, bool useHitFX)
    {
        foreach (var target in hitTargets)
        {
            // OnlyKill skips survivors and OnlyNonKill skips killed targets; Always passes both.
            if (condition == ActivateCondition.OnlyKill && !target.Killed)
            {
                continue;
            }
            if (condition == ActivateCondition.OnlyNonKill && target.Killed)
            {
                continue;
            }

            var targetRb = target.Entity.transform;
            var direction = SpaceUtils.OnlyXZ(targetRb.position - transform.position).normalized;
            // insideUnitCircle lies in the X–Y plane, so this jitter, like positionOffset below,
            // moves the effect along X and vertically, not along Z. The default radius is 0.1.
            var offset = (Vector3)(UnityEngine.Random.insideUnitCircle * positionRandomization);

            var position = targetRb.position + Vector3.up * 0.8f + direction * distanceOffset + offset + (Vector3)positionOffset;
            // Bounds of ±0.5 scaled by the default 10 add up to ±5 degrees per axis on top of
            // angleOffset.
            var rotation = Quaternion.LookRotation(direction, Vector3.up) *
                                        Quaternion.Euler(angleOffset +
                                                         RandomUtility.GetRandomVectorFromRange(-Vector3.one / 2f, Vector3.one / 2f) * angleRandomization);
            var effect = Instantiate(effectPrefab, position, rotation);

            var particleSystem = effect.GetComponent<ParticleSystem>();
            // The prefab must have a ParticleSystem on its root; with this stop action the effect
            // removes itself when playback ends.
            particleSystem.SetStopAction(ParticleSystemStopAction.Destroy);

            // With the default range of 1 to 1, the scale is unchanged.
            effect.transform.localScale *= UnityEngine.Random.Range(scaleRange.minValue, scaleRange.maxValue);

            if (Time.timeScale == 0)
            {
                var main = particleSystem.main;
                main.useUnscaledTime = true;

                var customUpdate = particleSystem.GetComponent<CustomUpdateParticles>();
                if (customUpdate != null)
                {
                    customUpdate.UseTimeScale = false;
                }
            }
        }
    }
}
