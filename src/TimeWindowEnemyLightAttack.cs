/*
 * Adapts enemy light attack callbacks to ITimeWindowParryableAttack<AttackHit.Result>, carrying
 * the distances CombatMechanics reads for parry positioning. Perform and PerformWithDash forward
 * to their delegates, then stamp IsPartOfDoubleAttack onto the returned result.
 * GetObstaclesToDestroy forwards directly, and InterruptByKick invokes its callback only if one
 * was supplied.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimeWindowEnemyLightAttack : ITimeWindowParryableAttack<AttackHit.Result>
{
    public delegate AttackHit.Result PerformMethod(Entity target, TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time);
    public delegate AttackHit.Result PerformWithDashMethod(TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time);

    public EnemyController Owner { get; }

    public float MinDistanceFromTarget { get; }

    public float PreferredDashDistanceWithTarget { get; }

    /// <summary>
    /// Defaults to false; copied onto every result from Perform and PerformWithDash.
    /// </summary>
    public bool IsPartOfDoubleAttack { get; }

    private PerformWithDashMethod performWithDash;
    private PerformMethod perform;
    private System.Func<Vector2, IReadOnlyList<IDestructibleObject>> getObstaclesToDestroy;
    /// <summary>
    /// May be null, in which case InterruptByKick does nothing.
    /// </summary>
    private System.Action<TimedEvent> interruptWithKick;

    public TimeWindowEnemyLightAttack(
        EnemyController owner,
        float minDistanceFromTarget,
        float preferredDashDistanceWithTarget,
        PerformWithDashMethod performWithDash,
        PerformMethod perform,
        System.Func<Vector2, IReadOnlyList<IDestructibleObject>> getObstaclesToDestroy,
        System.Action<TimedEvent> interruptWithKick,
        bool isPartOfDoubleAttack = false)
    {
        this.Owner = owner;
        this.MinDistanceFromTarget = minDistanceFromTarget;
        this.PreferredDashDistanceWithTarget = preferredDashDistanceWithTarget;
        this.performWithDash = performWithDash;
        this.perform = perform;
        this.getObstaclesToDestroy = getObstaclesToDestroy;
        this.interruptWithKick = interruptWithKick;
        this.IsPartOfDoubleAttack = isPartOfDoubleAttack;
    }

    public AttackHit.Result PerformWithDash(TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time)
    {
        var result = performWithDash(timedEvent, direction, playerPerformedInput, attackResponse, time);
        // Overwrites any value the callback set for this flag.
        result.IsPartOfDoubleAttack = this.IsPartOfDoubleAttack;
        return result;
    }

    public AttackHit.Result Perform(Entity target, TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time)
    {
        var result = perform(target, timedEvent, direction, playerPerformedInput, attackResponse, time);
        result.IsPartOfDoubleAttack = this.IsPartOfDoubleAttack;
        return result;
    }

    public IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction)
    {
        return getObstaclesToDestroy(direction);
    }

    public void InterruptByKick(TimedEvent timedEvent)
    {
        interruptWithKick?.Invoke(timedEvent);
    }
}
