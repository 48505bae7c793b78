/*
 * Base class for enemy hold attacks that stay registered with a combat manager while active.
 * Perform goes through a CharacterActionBehaviour. That behaviour gets a predicate saying no other
 * high-priority action is in progress, and an interrupt behaviour that interrupts all of the
 * character's actions. Once allowed, Perform cancels any running attack and registers it again
 * with the new event and finish callback. Subclasses decide which combat manager register and
 * unregister methods are used. When the attack signals an interrupt at an event, this action
 * cancels itself and passes the event on through InterruptOnEvent.
 */
using System;
using MibeNo.CharacterActionsSystem;
using UnityEngine;

public abstract class HoldAttackAction<THoldAttack> : CharacterActionBase, IInterruptableAction where THoldAttack : IEnemyHoldAttack
{
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterActionsContext characterActionsContext;
    [SerializeField] private THoldAttack attack;
    [SerializeField] private CombatManager combatManager;
    
    [field: SerializeField] public GameObject User { get; set; }
    
    private CharacterActionBehaviour characterAction;
    
    public THoldAttack Attack => attack;

    public event Action<TimedEvent> InterruptOnEvent;
    
    private void Awake()
    {
        characterAction = new CharacterActionBehaviour(() =>
            characterActionsContext.NoHighPriorityActionsInProgressExcept(this), this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));

        // If no combat manager is set in the inspector, the GameplayManager singleton's one is
        // used. This happens in Awake, before Start and any Perform call.
        if (combatManager == null)
        {
            combatManager = Singleton<GameplayManager>.GetInstance().CombatManager;
        }
    }

    private void Start()
    {
        // The handler calls Interrupt first, so the attack is already unregistered and cancelled
        // when InterruptOnEvent listeners run.
        Attack.OnInterruptOnEvent += timedEvent =>
        {
            Interrupt(null);
            InterruptOnEvent?.Invoke(timedEvent);
        };
    }

    private void OnDestroy()
    {
        // Unity's null check also catches a combat manager that was destroyed before this object.
        if (combatManager != null)
        {
            UnregisterAttack(combatManager);
        }
    }

    protected abstract void RegisterAttack(CombatManager combatManager, TimedEvent timedEvent, Action onFinished);
    protected abstract void UnregisterAttack(CombatManager combatManager);

    public void Perform(TimedEvent timedEvent, Action onFinished)
    {
        characterAction.Perform(() =>
        {
            // Cancelling and unregistering first means a repeated Perform restarts the attack
            // instead of stacking a second registration.
            Interrupt(this);
            UnregisterAttack(combatManager);
            RegisterAttack(combatManager, timedEvent, onFinished);
        });
    }

    public bool IsInProgress() => Attack.InProgress;

    public void Interrupt(object interruptionSource)
    {
        UnregisterAttack(combatManager);
        Attack.Cancel();
    }
}
