/*
 * Adds an enabled state and a flow cost to an attack action. A perform returns null while
 * disabled, or when flow is short unless the cost is ignored. Otherwise the attack runs inside the
 * action behaviour, flow is spent as the settings allow, and the post-perform steps run.
 */
using System;
using UnityEngine;
using MibeNo.CharacterActionsSystem;

public abstract class PowerAttackAction<TAttack, TResult> :
    NewAttackActionBase<TAttack, TResult>, IChainedAction, IPower
    where TAttack : class, IDirectionalAttack
    where TResult : class
{
    [field: SerializeField]
    public bool Enabled { get; private set; }

    [field: SerializeField]
    public FlowModule FlowModule { get; private set; }

    [field: SerializeField]
    public bool DontSpendFlowOnMiss { get; set; }

    public bool CanInterrupt => Attack.CanInterrupt;

    public Action OnEnabledChanged { get; set; }

    protected abstract bool ShouldSpendFlow(TResult result);

    protected override void Configure(AttackConfiguration attackConfiguration)
    {
    }

    /// <summary>
    /// Returns null when the action is disabled or cannot be afforded; a shortage also fires a
    /// notification. ignoreActionStatus performs it whatever other actions are in progress.
    /// </summary>
    protected TResult PerformAsPowerAttackAction(Func<TResult> performAttack, bool ignoreFlowCost = false, bool ignoreActionStatus = false)
    {
        if (!Enabled)
        {
            return null;
        }

        if (!ignoreFlowCost && !FlowModule.CanAfford())
        {
            FlowModule.Flow.NotifyFlowShortage();
            return null;
        }

        return CharacterActionBehaviour.Perform(() =>
        {
            var attackResult = performAttack();

            // With DontSpendFlowOnMiss off, flow is spent on every perform; with it on, only when
            // ShouldSpendFlow agrees. For example, a miss with the flag set leaves flow unchanged.
            if (!ignoreFlowCost && (!DontSpendFlowOnMiss || ShouldSpendFlow(attackResult)))
            {
                FlowModule.SpendFlow();
            }

            // This runs after spending, so the follow-ups and onStarted see the reduced flow.
            OnAttackPerformed(attackResult);

            return attackResult;
        }, ignoreActionStatus);
    }

    public void Enable()
    {
        Enabled = true;
        // Enable and Disable notify listeners even when the value did not change.
        OnEnabledChanged?.Invoke();
    }

    public void Disable()
    {
        Enabled = false;
        OnEnabledChanged?.Invoke();
    }
}
