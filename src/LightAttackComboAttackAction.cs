/*
 * Forwards a light combo attack and all its options to the combo base class's CreateResult, which
 * wraps the call; attackIndex -1 and forceMiss false are the defaults passed on.
 */
using System;
using UnityEngine;

public class LightAttackComboAttackAction : ComboAttackAction<LightAttackComboAttack, AttackResult>
{
    public AttackResult Perform(Vector2 direction, TimedEvent timedEvent, Action onFinished,
        Func<RaycastHit, bool> ignoreHit = null, bool dealDamage = true,
        TimedEvent endTimedEvent = null, int attackIndex = -1, bool forceMiss = false)
        {
            return CreateResult(() => Attack.Perform(direction, timedEvent, onFinished, ignoreHit, dealDamage,
                endTimedEvent, attackIndex, forceMiss));
        }
}
