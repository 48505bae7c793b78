/*
 * Declares a parryable attack, generic over its result type, that is performed either against a
 * target or with a dash, with distance settings, an owner and an obstacle query.
 */
using System.Collections.Generic;
using UnityEngine;

public interface ITimeWindowParryableAttack<TResult>
{
    /// <summary>
    /// Mirrors PerformWithDash's signature, so that method can be passed as a delegate.
    /// </summary>
    delegate TResult PerformWithDashMethod (TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time);
    /// <summary>
    /// Mirrors Perform's signature, with the target entity first.
    /// </summary>
    delegate TResult PerformMethod(Entity target, TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time);

    EnemyController Owner { get; }
    float MinDistanceFromTarget { get; }
    float PreferredDashDistanceWithTarget { get; }
    
    TResult PerformWithDash(TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time);
    TResult Perform(Entity target, TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time);
    IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction);
}
