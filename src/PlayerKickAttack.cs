/*
 * Performs a kick. It starts a timed action whose length is given or taken from the rhythm, plays
 * the animation, and runs the base attack. For each target hit, it applies knockback and, if
 * enabled, marks the enemy vulnerable. If any knockback will kill, it schedules a flow gain. The
 * Set methods configure crit marking, knockback range, hazard damage and flow gain on kill, and
 * the values are read on later Perform calls.
 */
using System;
using System.Collections.Generic;
using MibeNo.Audio;
using UnityEngine;
using Random = UnityEngine.Random;

public class PlayerKickAttack : PlayerAttackBase
{
    [SerializeField] private Flow flow;
    [SerializeField] private KickKnockback kickKnockback;
    [SerializeField] private AttackAnimationComponent animationComponent;

    private bool markCritOnHit;
    protected override AttackType AttackType => AttackType.Kick;
    
    protected override int BossBalanceDamage => attackHit.BalanceDamage;

    public void SetMarkCritOnHit(bool markCritOnHit)
    {
        this.markCritOnHit = markCritOnHit;
    }

    public void SetExtraRangeMultiplier(float extraRangeMultiplier)
    {
        kickKnockback.SetExtraRangeMultiplier(extraRangeMultiplier);
    }
    
    public void SetExtraHazardDamage(int extraHazardDamage)
    {
        kickKnockback.SetExtraHazardDamage(extraHazardDamage);
    }

    private int flowGainOnKill;

    public AttackResult Perform(Vector2 direction, Action onFinished, bool dealDamage = true, TimedEvent endTimedEvent = null, float knockbackRangeMultiplier = 1f, List<Entity> specifiedTargets = null, bool blockable = true, float duration = -1f)
    {
        // A negative duration means the length is derived instead. It is the time left until
        // endTimedEvent's target time, or otherwise the time until the beat after the closest one;
        // for example, if the closest beat is 8, it is the time to beat 9.
        if (duration < 0)
            duration = endTimedEvent != null 
                ? (float)(endTimedEvent.TimeRange.TargetTime - RhythmContext.TimeContext.PreciseTime) 
                : RhythmContext.BeatSystem.GetTimeToBeat(RhythmContext.BeatSystem.GetClosestBeat() + 1);
        actionTimeState.StartProgress(duration, 0, () =>
        {
            // The base OnFinished is appended, so it runs after the caller's callback when the
            // action completes.
            onFinished += OnFinished;
            onFinished?.Invoke();
        });
        animationComponent.PlayAnimation(duration);

        // This flag is set inside the per-target callback and read right after PerformAttack
        // returns, so only hits processed during that call count.
        bool knockbackWillKillTarget = false;
        AttackResult result = PerformAttack(direction, (target, a) => ProcessTarget(target, a, targetHit =>
        {
            // With crit marking on, each hit entity must carry an EnemyController.
            if (markCritOnHit)
                targetHit.Entity.GetComponent<EnemyController>().Vulnerability.MarkVulnerable();
            if (kickKnockback.OnHitResult(direction, new[] { targetHit }, knockbackRangeMultiplier).WillKillTarget)
                knockbackWillKillTarget = true;
        }, blockable), dealDamage, specifiedTargets);

        // The flag is a bool, so at most one flow gain is scheduled per kick, however many targets
        // die.
        if (knockbackWillKillTarget)
            flow.ScheduleFlowGain(flowGainOnKill);

        OnPerform?.Invoke();
        return result;
    }

    public void SetFlowGainOnKill(int flowGainOnKill)
    {
        this.flowGainOnKill = flowGainOnKill;
    }
}
