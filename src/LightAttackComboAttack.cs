/*
 * Exposes a combo of LightAttack steps. Perform forwards every option to a step's Perform through
 * the base CreateResult, passing attackIndex, default -1, with the call.
 */
using System;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public class LightAttackComboAttack : ComboAttack<LightAttack, AttackResult>
{
    public AttackResult Perform(Vector2 direction, TimedEvent timedEvent, Action onFinished, Func<RaycastHit, bool> ignoreHit = null, bool dealDamage = true, TimedEvent endTimedEvent = null, int attackIndex = -1, bool forceMiss = false)
    {
        return CreateResult(attack => attack.Perform(direction, timedEvent, onFinished, ignoreHit, dealDamage, endTimedEvent, forceMiss), attackIndex);
    }
}
