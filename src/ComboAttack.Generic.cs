/*
 * Cycles through a list of timed attacks as a combo. Each perform advances the index, wrapping at
 * the end, moves the OnFinished subscription to the new current attack and works out the next
 * attack. That next attack answers the range, response and ranged queries. The time window manager
 * signals when attacks are evaluated, and if no attack was used since the last signal, the combo
 * restarts from the first attack. The subscription follows the manager when the provider swaps it.
 */
using System;
using System.Linq;
using MibeNo.CharacterActionsSystem;
using UnityEngine;
using Assets.IUnified;

public abstract class ComboAttack<TAttack, TResult> : MonoBehaviour, IDirectionalAttack
where TAttack : class, IDirectionalAttack, ITimedAction
where TResult : class
{
    [Serializable]
    private class AttackCtr : IUnifiedContainer<TAttack> {}

    /// <summary>
    /// ComboAttacks builds a fresh array from these containers on every read.
    /// </summary>
    [SerializeField] private AttackCtr[] comboAttacksCtrs;

    [SerializeField] private ObservableValueProvider<TimeWindowManager> timeWindowManagerProvider;

    public TAttack[] ComboAttacks => comboAttacksCtrs
        .Select(x => x.Result).ToArray();

    [field: SerializeField] public GameObject User { get; set; }

    protected TAttack CurrentAttack;
    public TAttack NextAttack { get; private set; }

    /// <summary>
    /// -1 means the combo has not started, so the next perform goes to index 0.
    /// </summary>
    private int currentAttackIndex = -1;

    private bool attackUsedInCurrentTimeWindow = false;

    private TimeWindowManager TimeWindowManager => timeWindowManagerProvider.Result.GetValue();

    private void Awake()
    {
        // With index -1, ElementAtOrDefault gives no current attack, and NextAttack becomes index
        // 0 because (-1 + 1) % n is 0.
        RestartCombo();
    }

    private void Start()
    {
        TimeWindowManager.OnAttacksEvaluated += OnAttacksEvaluated;
        timeWindowManagerProvider.Result.OnChanged += OnRythmContextChanged;
    }

    private void OnDestroy()
    {
        if (TimeWindowManager != null)
        {
            TimeWindowManager.OnAttacksEvaluated -= OnAttacksEvaluated;
        }

        if (timeWindowManagerProvider != null)
        {
            timeWindowManagerProvider.Result.OnChanged -= OnRythmContextChanged;
        }
    }

    private void OnAttacksEvaluated()
    {
        // Restarts only a combo that has started and had no attack in this window; the flag is
        // cleared on every evaluation.
        if (!attackUsedInCurrentTimeWindow && currentAttackIndex >= 0)
        {
            RestartCombo();
        }
        attackUsedInCurrentTimeWindow = false;
    }

    private void OnRythmContextChanged(TimeWindowManager oldValue, TimeWindowManager newValue)
    {
        if (oldValue != null)
        {
            oldValue.OnAttacksEvaluated -= OnAttacksEvaluated;
        }

        // Moves the handler from the old manager to the new one so each window is counted only
        // once.
        newValue.OnAttacksEvaluated += OnAttacksEvaluated;
    }

    private void GoToNextAttack()
    {
        int attackIndex = this.currentAttackIndex + 1;
        // With three attacks, index 2 becomes 3 % 3 = 0 and wraps to the first attack.
        attackIndex = attackIndex % ComboAttacks.Length;

        GoToAttack(attackIndex);
    }

    private void GoToAttack(int attackIndex)
    {
        currentAttackIndex = attackIndex;

        if (CurrentAttack != null)
        {
            CurrentAttack.OnFinished -= OnFinished;
        }
        CurrentAttack = ComboAttacks.ElementAtOrDefault(attackIndex);
        if (CurrentAttack != null)
        {
            // Adds the delegate that OnFinished holds at this moment, so handlers added to
            // OnFinished later are not forwarded until the next switch.
            CurrentAttack.OnFinished += OnFinished;
        }

        NextAttack = ComboAttacks[(attackIndex + 1) % ComboAttacks.Length];
    }

    private void RestartCombo()
    {
        GoToAttack(-1);
    }

    /// <summary>
    /// Performs the next attack of the combo; a result that is not an AttackResult reads as null.
    /// </summary>
    public virtual AttackResult Perform(Vector2 direction, TimedEvent timedEvent, Action onFinished)
        => CreateResult(attack => attack.Perform(direction, timedEvent, onFinished) as TResult) as AttackResult;

    /// <summary>
    /// An index of -1 advances the combo, and any other value jumps to that index. Marking the
    /// window as used stops OnAttacksEvaluated from restarting the combo, and OnPerform receives
    /// the result even when it is null.
    /// </summary>
    protected TResult CreateResult(Func<TAttack, TResult> getResult, int attackIndex = -1)
    {
        if (attackIndex == -1)
        {
            GoToNextAttack();
        }
        else
        {
            GoToAttack(attackIndex);
        }

        TResult result = getResult(CurrentAttack);

        attackUsedInCurrentTimeWindow = true;

        OnPerform?.Invoke(result);
        return result;
    }

    public bool IsResponseCorrect(AttackResponse attackResponse) => NextAttack.IsResponseCorrect(attackResponse);

    public bool InRange(Entity target) => NextAttack.InRange(target);

    public bool IsInProgress()
    {
        // The combo counts as in progress if any attack reports it is.
        return ComboAttacks.Any(x => x.IsInProgress());
    }

    public void Cancel()
    {
        CurrentAttack?.Cancel();
    }

    public bool IsRanged() => NextAttack.IsRanged();

    public Action OnFinished { get; set; }
    public Action<TResult> OnPerform {get;set;}

    public string Name => GetType().Name;
    /// <summary>
    /// Interruption depends only on the attack currently selected.
    /// </summary>
    public bool CanInterrupt => CurrentAttack != null && CurrentAttack.CanInterrupt;
}
