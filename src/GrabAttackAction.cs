/*
 * Grab variant of the hold attack action. Its attack is registered and unregistered through the
 * combat manager's grab attack methods.
 */
using System;
using UnityEngine;

public class GrabAttackAction : HoldAttackAction<GrabAttack>
{
    protected override void RegisterAttack(CombatManager combatManager, TimedEvent timedEvent, Action onFinished)
    {
        combatManager.RegisterGrabAttack(Attack, timedEvent, onFinished);
    }

    protected override void UnregisterAttack(CombatManager combatManager)
    {
        combatManager.UnregisterGrabAttack(Attack);
    }
}
