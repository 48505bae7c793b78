/*
 * Combo attack that runs a directional timed attack through CharacterActionBehaviour and returns
 * its result. The generic base passes the attack's CanInterrupt through as an IChainedAction,
 * which decides whether the combo counts as low priority while it runs.
 */
using System;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public class ComboAttackAction : ComboAttackAction<ComboAttack, AttackResult>
{
    public AttackResult Perform(Vector2 direction, TimedEvent timedEvent, Action onFinished)
    {
        return CreateResult(() => Attack.Perform(direction, timedEvent, onFinished));
    }
}


public abstract class ComboAttackAction<TAttack, TResult>
    : NewAttackActionBase<TAttack, TResult>, IChainedAction
    where TAttack : class, IDirectionalAttack, ITimedAction
    where TResult : class
{
    public bool CanInterrupt => Attack.CanInterrupt;

    protected override void Configure(AttackConfiguration attackConfiguration) { }

    /// <summary>
    /// getResult runs inside the behaviour's perform callback, and OnAttackPerformed receives the
    /// result before it is returned.
    /// </summary>
    protected TResult CreateResult(Func<TResult> getResult)
    {
        return CharacterActionBehaviour.Perform(
            () =>
            {
                var result = getResult();
                OnAttackPerformed(result);
                return result;
            });
    }
}
