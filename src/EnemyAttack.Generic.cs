/*
 * Wraps an inspector-assigned directional attack as an enemy attack and forwards timing hooks to
 * every IEnemyAttackComponent on the same GameObject. Prepare sets a prepared flag, which Cancel
 * clears and which is also cleared whenever a result is taken through GetResult. IsInProgress
 * therefore reports true from preparation until the attack is performed or cancelled, even before
 * the inner attack starts.
 */
using System;
using UnityEngine;
using Assets.IUnified;

public abstract class EnemyAttack<TAttackImpl, TResult> : MonoBehaviour, IEnemyAttack
    where TAttackImpl : class, IDirectionalAttack
    where TResult : class
{
    [SerializeField] private AttackCtr attackCtr;
    [SerializeField] private AttackHit attackHit;

    private IEnemyAttackComponent[] enemyAttackComponents;

    private bool prepared;

    protected TAttackImpl Attack => attackCtr.Result;

    public GameObject User => Attack.User;
    public Action OnFinished { get; set; }

    public bool Performing => Attack.IsInProgress();
    public string Name => GetType().Name;
    public AttackType AttackType => attackHit.AttackType;

    public bool CanInterrupt => true;

    private void Awake()
    {
        // The lambda reads OnFinished when the attack finishes, so callers may assign it after
        // Awake.
        Attack.OnFinished += () => OnFinished?.Invoke();
        // Components are gathered once here; any added later get no hooks and no User.
        enemyAttackComponents = GetComponents<IEnemyAttackComponent>();
        foreach (var component in enemyAttackComponents)
        {
            component.User = User;
        }

        OnAwake();
    }

    protected virtual void OnAwake() { }

    /// <summary>
    /// The combat manager's form: the attack goes off with no aim and no timed event.
    /// </summary>
    public AttackResult Perform(Action onFinished) => GetResult(() => Attack.Perform(Vector2.zero, null, onFinished) as TResult) as AttackResult;

    public void OnWindowClose(TimedEvent timedEvent)
    {
        foreach (var component in enemyAttackComponents)
        {
            component.OnWindowClose(timedEvent);
        }
    }

    public void OnBeatEnd(TimeWindowManager.WindowResult windowResult)
    {
        foreach (var component in enemyAttackComponents)
        {
            component.OnNextWindowClose(windowResult.TimedEvent, windowResult.AttackResponse, windowResult.Time);
        }
    }

    public void Prepare(TimedEvent timedEvent)
    {
        foreach (var component in enemyAttackComponents)
        {
            component.Prepare(timedEvent);
        }

        prepared = true;
    }

    // same as prepare, just starts actions during attack window instead of before without making it necessary to dodge during read window or ignore it
    public void VisualPrepare(TimedEvent timedEvent)
    {
        foreach (var component in enemyAttackComponents)
        {
            // Unlike Prepare, this leaves the prepared flag untouched.
            component.OnBeat(timedEvent);
        }
    }
    
    public void Cancel()
    {
        prepared = false;
        Attack.Cancel();
    }

    public bool IsResponseCorrect(AttackResponse attackResponse) => Attack.IsResponseCorrect(attackResponse);
    public bool InRange(Entity target) => Attack.InRange(target);

    /// <summary>
    /// Performing reflects only the inner attack, while this also counts an attack that is prepared
    /// but not yet performed.
    /// </summary>
    public bool IsInProgress() => Attack.IsInProgress() || prepared;
    public bool IsPrepared() => prepared;

    protected TResult GetResult(Func<TResult> getResult)
    {
        // The flag is cleared before the delegate runs, so it is already false even if the perform
        // throws.
        prepared = false;
        return getResult();
    }

    public bool IsRanged() => Attack.IsRanged();

    [System.Serializable]
    public class AttackCtr : IUnifiedContainer<TAttackImpl>
    {
    }
}
