/*
 * Adapts enemy half-beat attack callbacks to
 * ITimeWindowParryableAttack<CombatManager.HalfBeatAttackResult>. The constructor stores the
 * owner, the main-beat and half-beat timed events, and the distances CombatMechanics reads when
 * positioning a parry. It also stores three delegates. PerformWithDash, Perform and
 * GetObstaclesToDestroy each pass their arguments straight to the matching delegate and return its
 * result unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TimeWindowEnemyHalfBeatLightAttack : ITimeWindowParryableAttack<CombatManager.HalfBeatAttackResult>
{
    public EnemyController Owner { get; }
    public TimedEvent MainBeatTimedEvent { get; }
    public TimedEvent HalfBeatTimedEvent { get; }
    /// <summary>
    /// Gap that parry positioning leaves between the two characters.
    /// </summary>
    public float MinDistanceFromTarget { get; }
    /// <summary>
    /// Share of the gap given first to the enemy's dash during parry positioning.
    /// </summary>
    public float PreferredDashDistanceWithTarget { get; }

    public delegate CombatManager.HalfBeatAttackResult PerformMethod(Entity target, TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time);
    /// <summary>
    /// Unlike PerformMethod, the dash variant takes no target.
    /// </summary>
    public delegate CombatManager.HalfBeatAttackResult PerformWithDashMethod(TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time);

    /// <summary>
    /// Invoked with no null check, so calling a method whose delegate is null throws a
    /// NullReferenceException.
    /// </summary>
    private PerformWithDashMethod performWithDash;
    private PerformMethod perform;
    private System.Func<Vector2, IReadOnlyList<IDestructibleObject>> getObstaclesToDestroy;

    public TimeWindowEnemyHalfBeatLightAttack(EnemyController owner, TimedEvent mainBeatTimedEvent, TimedEvent halfBeatTimedEvent, float minDistanceFromTarget, float preferredDashDistanceWithTarget, PerformWithDashMethod performWithDash, PerformMethod perform, System.Func<Vector2, IReadOnlyList<IDestructibleObject>> getObstaclesToDestroy)
    {
        this.Owner = owner;
        this.MainBeatTimedEvent = mainBeatTimedEvent;
        this.HalfBeatTimedEvent = halfBeatTimedEvent;
        this.MinDistanceFromTarget = minDistanceFromTarget;
        this.PreferredDashDistanceWithTarget = preferredDashDistanceWithTarget;
        this.performWithDash = performWithDash;
        this.perform = perform;
        this.getObstaclesToDestroy = getObstaclesToDestroy;
    }

    public CombatManager.HalfBeatAttackResult PerformWithDash(TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time)
    {
        return performWithDash(timedEvent, direction, playerPerformedInput, attackResponse, time);
    }

    public CombatManager.HalfBeatAttackResult Perform(Entity target, TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time)
    {
        return perform(target, timedEvent, direction, playerPerformedInput, attackResponse, time);
    }

    public IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction)
    {
        return getObstaclesToDestroy(direction);
    }
}
