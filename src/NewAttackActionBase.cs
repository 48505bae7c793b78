/*
 * Wraps an attack component, resolved through a serialized container, as a character action. On
 * Awake it builds the attack configuration and lets the derived class fill it. It then creates an
 * action behaviour that allows performing only when no high-priority action is running and that
 * interrupts all other actions first. Progress checks and interruption go straight to the attack;
 * after a perform, OnAttackPerformed runs the configured follow-ups and then the onStarted
 * callback.
 */
using System;
using UnityEngine;
using MibeNo.CharacterActionsSystem;
using Assets.IUnified;

public abstract class NewAttackActionBase<TAttack, TResult> :
    CharacterActionBase, IInterruptableAction, ITimedAction
    where TAttack : class, IAttackBase, ITimedAction
    where TResult : class
{
    public Action<TResult> onStarted;

    [SerializeField]
    private CharacterActions characterActions;
    [SerializeField]
    private CharacterActionsContext characterActionsContext;

    [SerializeField]
    private AttackCtr attackCtr;
    private CharacterActionBehaviour<TResult> characterActionBehaviour;
    protected AttackConfiguration attackConfiguration;

    protected abstract void Configure(AttackConfiguration attackConfiguration);

    public TAttack Attack
    {
        get { return attackCtr.Result; }
    }

    protected CharacterActionBehaviour<TResult> CharacterActionBehaviour
    {
        get { return characterActionBehaviour; }
    }

    void Awake()
    {
        attackConfiguration = new AttackConfiguration();
        // Configure runs before the behaviour is created, so a derived class must not use
        // CharacterActionBehaviour inside it.
        Configure(attackConfiguration);

        characterActionBehaviour = new CharacterActionBehaviour<TResult>(
            () => characterActionsContext.NoHighPriorityActionsInProgress(), this);

        characterActionBehaviour.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
    }

    public virtual bool CanPerform()
    {
        return characterActionBehaviour.CanPerform();
    }

    public bool IsInProgress()
    {
        return Attack.IsInProgress();
    }

    public void Interrupt(object interruptionSource)
    {
        ((IAttackBase)Attack).Cancel();
    }

    protected void OnAttackPerformed(TResult attackResult)
    {
        attackConfiguration.ExecutePostPerformActions();
        onStarted?.Invoke(attackResult);
    }

    [Serializable]
    class AttackCtr : IUnifiedContainer<TAttack>
    {
    }
}
