using System;
using System.Linq;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using UnityEngine;

/// <summary>
/// The throw power: takes the throwable lying within reach of the player and throws it where the
/// player aims, at the enemy or gong the aim finds, or else just along the aim. It needs the power
/// enabled, a throwable in reach and enough flow, which it spends. While the power is enabled the
/// throwable it would take is highlighted.
/// </summary>
public class ThrowAction : CharacterActionBase, IChainedAction, IPower
{
    [SerializeField] private GameObject user;
    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterActionsContext characterActionsContext;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private CharacterMovement characterMovement;
    [SerializeField] private ActionTimeState actionTimeState;
    [SerializeField] private TargetDetectionAttackShape targetDetectionAttackShape;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
    [SerializeField] private LayerMask throwablesLayer;
    [SerializeField] private float pickUpRange = 3f;
    /// <summary>
    /// Height above the player's feet the throw leaves from.
    /// </summary>
    [SerializeField] private float throwHeight = 1.25f;
    [SerializeField] private float duration = 0.3f;

    [field: SerializeField]
    public bool Enabled { get; private set; }

    [field: SerializeField]
    public FlowModule FlowModule { get; private set; }

    public Action OnEnabledChanged { get; set; }

    /// <summary>
    /// Raised after every throw.
    /// </summary>
    public event Action<Result> OnPerform;

    public bool CanInterrupt => actionTimeState.CanInterrupt;

    private CharacterActionBehaviour<Result> characterAction;
    private IThrowable highlightedThrowable;
    private float? critMultiplier;
    private int flowGainOnKill;

    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();

    private void Awake()
    {
        // Like the other powers, a throw is blocked only by high-priority actions and interrupts
        // the rest.
        characterAction = new CharacterActionBehaviour<Result>(characterActionsContext.NoHighPriorityActionsInProgress, this);
        characterAction.SetInterruptBehaviour(new InterruptAllBehaviour(characterActions));
    }

    private void Update()
    {
        Highlight(Enabled ? FindThrowable() : null);
    }

    private void OnDisable()
    {
        Highlight(null);
    }

    public void Enable()
    {
        Enabled = true;
        OnEnabledChanged?.Invoke();
    }

    /// <summary>
    /// Kills made by a throw schedule this much flow; 0 schedules none.
    /// </summary>
    public void SetFlowGainOnKill(int flowGainOnKill)
    {
        this.flowGainOnKill = flowGainOnKill;
    }

    /// <summary>
    /// Replaces the crit multiplier a throw at an enemy passes on.
    /// </summary>
    public void SetCritMultiplier(float critMultiplier)
    {
        this.critMultiplier = critMultiplier;
    }

    /// <summary>
    /// Back to the throwable's own crit multiplier.
    /// </summary>
    public void ClearCritMultiplier()
    {
        critMultiplier = null;
    }

    /// <summary>
    /// Throws along the direction (a zero direction throws the way the player faces). Returns null
    /// when nothing was thrown: the power is disabled, no throwable is in reach, flow is short
    /// (which is also announced) or another action blocks the throw.
    /// </summary>
    public Result TryPerform(Vector2 direction)
    {
        if (!Enabled)
        {
            return null;
        }

        var throwable = FindThrowable();
        if (throwable == null)
        {
            return null;
        }

        if (!FlowModule.CanAfford())
        {
            FlowModule.Flow.NotifyFlowShortage();
            return null;
        }

        return characterAction.Perform(() => Throw(throwable, direction));
    }

    public bool IsInProgress()
    {
        return actionTimeState.InProgress;
    }

    public void Interrupt(object interruptionSource)
    {
        actionTimeState.Cancel();
    }

    private Result Throw(IThrowable throwable, Vector2 direction)
    {
        if (direction == Vector2.zero)
        {
            direction = characterMovement.Direction.TopDown3DTo2D();
        }
        direction = direction.normalized;

        characterMovement.FaceDirection(direction);
        characterAnimations.Throw.Play();
        actionTimeState.StartProgress(duration, 0f, null);

        // The throwable leaves the hand, so it is no longer the one on offer.
        Highlight(null);

        var startPosition = user.transform.position + Vector3.up * throwHeight;
        var aim = direction.TopDown2DTo3D();
        var possibleTargets = CombatManager.RegisteredEnemies
            .Where(x => x != null && x.Entity.CurrentHealth > 0)
            .Select(x => x.gameObject)
            .ToArray();
        var target = targetDetectionAttackShape.GetTarget(aim, possibleTargets);
        var enemy = target != null ? target.GetComponent<EnemyController>() : null;
        var gong = target != null && enemy == null ? target.GetComponent<Gong>() : null;

        Result result;
        bool killedAnyone;
        if (enemy != null)
        {
            var throwResult = throwable.ThrowAtEnemy(startPosition, enemy, critMultiplier);
            result = new Result(enemy, throwResult.Stunned, null);
            killedAnyone = throwResult.KilledAnyone;
        }
        else if (gong != null)
        {
            throwable.ThrowAtGong(startPosition, gong);
            result = new Result(null, false, gong);
            killedAnyone = false;
        }
        else
        {
            killedAnyone = throwable.ThrowInDirection(startPosition, aim).KilledAnyone;
            result = new Result(null, false, null);
        }

        FlowModule.SpendFlow();
        if (killedAnyone && flowGainOnKill != 0)
        {
            FlowModule.Flow.ScheduleFlowGain(flowGainOnKill);
        }

        OnPerform?.Invoke(result);
        return result;
    }

    /// <summary>
    /// Of the active throwables in reach, the one with the highest pick priority, the nearest
    /// first among equals.
    /// </summary>
    private IThrowable FindThrowable()
    {
        var position = user.transform.position;
        return Physics.OverlapSphere(position, pickUpRange, throwablesLayer, QueryTriggerInteraction.Collide)
            .Select(x => x.GetComponentInParent<IThrowable>())
            .Where(x => x != null && !(x is UnityEngine.Object o && o == null) && x.IsActive())
            .Distinct()
            .OrderByDescending(x => x.PickPriority)
            .ThenBy(x => Vector3.Distance(position, x.Transform.position))
            .FirstOrDefault();
    }

    private void Highlight(IThrowable throwable)
    {
        if (ReferenceEquals(throwable, highlightedThrowable))
        {
            return;
        }

        if (highlightedThrowable != null && !(highlightedThrowable is UnityEngine.Object o && o == null))
        {
            highlightedThrowable.SetHighlighted(false);
        }

        highlightedThrowable = throwable;
        highlightedThrowable?.SetHighlighted(true);
    }

    /// <summary>
    /// What a throw hit: the enemy thrown at and whether it was stunned, or the gong hit. A throw
    /// along the aim leaves all empty.
    /// </summary>
    public class Result
    {
        public EnemyController Enemy { get; }
        public bool EnemyStunned { get; }
        public Gong HitGong { get; }

        public Result(EnemyController enemy, bool enemyStunned, Gong hitGong)
        {
            Enemy = enemy;
            EnemyStunned = enemyStunned;
            HitGong = hitGong;
        }
    }
}
