/*
 * Extends IAttackBase with a directional perform that takes a timed event and finish callback and
 * returns an AttackResult.
 */
using System;
using UnityEngine;

public interface IDirectionalAttack : IAttackBase
{
    AttackResult Perform(Vector2 direction, TimedEvent timedEvent, Action onFinished);
}
