/*
 * Non-generic enemy attack whose Perform passes a timed event with a zero direction.
 */
using System;
using UnityEngine;

public class EnemyAttack : EnemyAttack<IDirectionalAttack, AttackResult>
{
    public AttackResult Perform(TimedEvent timedEvent, Action onFinished)
    {
        return GetResult(() => Attack.Perform(Vector2.zero, timedEvent, onFinished));
    }
}
