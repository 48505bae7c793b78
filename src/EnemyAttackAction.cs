/*
 * Wraps an IEnemyAttack chosen through a serialized container so it can act as a character action.
 * The generic base forwards each IEnemyAttack call to the wrapped attack and the concrete subclass
 * forwards Perform. Awake builds the action behaviour and relays the attack's OnFinished to this
 * component's OnFinished.
 */
using System;
using MibeNo.CharacterActionsSystem;
using UnityEngine;
using Assets.IUnified;

public class EnemyAttackAction : EnemyAttackAction<IEnemyAttack, AttackResult>
{
    public override AttackResult Perform(Action onFinished)
    {
        return EnemyAttack.Perform(onFinished);
    }
}

public abstract class EnemyAttackAction<TAttack, TResult> : CharacterActionBase, IEnemyAttack
    where TAttack : class, IEnemyAttack
    where TResult : class
{
    /// <summary>
    /// Closes the container over TAttack for the serialized field below.
    /// </summary>
    [Serializable]
    public class AttackCtr : IUnifiedContainer<TAttack>
    {
    }

    [SerializeField]
    private CharacterActions characterActions;

    [SerializeField]
    private AttackCtr enemyAttackCtr;

    /// <summary>
    /// Awake reads this, so the container must hold an attack by then.
    /// </summary>
    protected TAttack EnemyAttack => enemyAttackCtr.Result;

    private CharacterActionBehaviour<TResult> characterAction;

    private void Awake()
    {
        characterAction = new CharacterActionBehaviour<TResult>(characterActions.NoActionInProgress, this);

        // The lambda reads OnFinished when it fires, so handlers assigned after Awake are still
        // called.
        EnemyAttack.OnFinished += () => OnFinished?.Invoke();
    }

    public abstract AttackResult Perform(Action onFinished);

    public bool IsInProgress()
    {
        return EnemyAttack.IsInProgress();
    }

    /// <summary>
    /// The interruption source is ignored; interrupting just cancels the attack, the same as
    /// Cancel.
    /// </summary>
    public void Interrupt(object interruptionSource)
    {
        EnemyAttack.Cancel();
    }

    public void OnWindowClose(TimedEvent timedEvent)
    {
        EnemyAttack.OnWindowClose(timedEvent);
    }

    public void OnBeatEnd(TimeWindowManager.WindowResult windowResult)
    {
        EnemyAttack.OnBeatEnd(windowResult);
    }

    public void Prepare(TimedEvent timedEvent)
    {
        EnemyAttack.Prepare(timedEvent);
    }

    public void VisualPrepare(TimedEvent timedEvent)
    {
        EnemyAttack.VisualPrepare(timedEvent);
    }

    public bool IsPrepared()
    {
        return EnemyAttack.IsPrepared();
    }

    public bool IsResponseCorrect(AttackResponse attackResponse)
    {
        return EnemyAttack.IsResponseCorrect(attackResponse);
    }

    public bool InRange(Entity target)
    {
        return EnemyAttack.InRange(target);
    }

    public bool IsRanged()
    {
        return EnemyAttack.IsRanged();
    }

    public void Cancel()
    {
        EnemyAttack.Cancel();
    }

    public AttackType AttackType => EnemyAttack.AttackType;
    [field: SerializeField] public GameObject User { get; set; }
    public Action OnFinished { get; set; }
    public bool CanInterrupt => true;
}
