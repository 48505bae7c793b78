/*
 * Overhead variant of the hold attack action. Its attack is registered and unregistered through
 * the combat manager's overhead attack methods, and nothing else changes.
 */
using System;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public class OverheadAttackAction : HoldAttackAction<OverheadAttack>
{
    protected override void RegisterAttack(CombatManager combatManager, TimedEvent timedEvent, Action onFinished)
    {
        combatManager.RegisterOverheadAttack(Attack, timedEvent, onFinished);
    }

    protected override void UnregisterAttack(CombatManager combatManager)
    {
        combatManager.UnregisterOverheadAttack(Attack);
    }
}
