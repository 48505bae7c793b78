/*
 * Provides the shared machinery for a player melee attack. Awake gathers lifecycle and hit-result
 * components from child transforms. Perform starts a timed progress aimed at the next beat and
 * then runs the attack. PerformAttack picks the targets and routes each one through a per-target
 * function, by default ProcessTarget. ProcessTarget decides whether an active enemy barrier
 * absorbs the hit, whether the target parries it, or whether damage is dealt, and it notifies the
 * matching component groups with a TargetHit. Subclasses supply AttackType, may change
 * BossBalanceDamage and OnAwake, and can pass their own per-target function or target list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using UnityEngine;

public abstract class PlayerAttackBase : MonoBehaviour, IDirectionalAttack
{
    [SerializeField]
    protected GameObject user;
    [SerializeField]
    protected ActionTimeState actionTimeState;
    [SerializeField]
    protected AttackHit attackHit;
    [SerializeField]
    private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField]
    protected IAttackShapeCtr attackShapeCtr;
    [SerializeField]
    protected CharacterDirection characterDirection;
    [Space]
    [SerializeField]
    private Transform attackComponentsTransform;
    [SerializeField]
    private Transform successfulHitComponentsTransform;
    [SerializeField]
    private Transform rhythmSuccessfulHitComponentsTransform;
    [SerializeField]
    private Transform parriedHitComponentsTransform;
    [SerializeField]
    private Transform commonHitComponentsTransform;
 
    /// <summary>
    /// These arrays are filled once in Awake from the matching transforms. The lifecycle components
    /// are told about targets in PerformAttack, and the hit-result groups are notified from
    /// ProcessTarget.
    /// </summary>
    protected IAttackLifeCycleComponent[] attackComponents;
    protected IAttackHitResult[] successfulHitComponents;
    protected IRhythmAttackHitResult[] rhythmSuccessfulHitComponents;
    protected IAttackHitResult[] parriedHitComponents;
    protected IAttackHitResult[] commonHitComponents;

    public GameObject User => user;
    public Action OnFinished { get; set; }
    public Action OnPerform { get; set; }
    public bool CanInterrupt => actionTimeState.CanInterrupt;
    public string Name => name;
    public int InitialDamage => attackHit.InitialDamage;
    public int InitialBalanceDamage => attackHit.InitialBalanceDamage;
    /// <summary>
    /// The context is resolved through the provider on every access, so beat data is read fresh at
    /// each Perform.
    /// </summary>
    protected RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();
    protected IAttackShape AttackShape => attackShapeCtr.Result;
    /// <summary>
    /// This is the balance amount scheduled on a boss that parries. Non-boss targets use the
    /// argument-free ScheduleDecrease instead.
    /// </summary>
    protected virtual int BossBalanceDamage => 1;
    protected abstract AttackType AttackType { get; }

    private void Awake()
    {
        // Unity's GetComponentsInChildren searches the transform's own object and its descendants,
        // and skips inactive objects by default.
        attackComponents = attackComponentsTransform.GetComponentsInChildren<IAttackLifeCycleComponent>();
        successfulHitComponents = successfulHitComponentsTransform.GetComponentsInChildren<IAttackHitResult>();
        // The rhythm transform is optional: without it the array is empty and the rhythm loop in
        // ProcessTarget does nothing. The other four transforms are read without a null check.
        rhythmSuccessfulHitComponents = rhythmSuccessfulHitComponentsTransform != null ? rhythmSuccessfulHitComponentsTransform.GetComponentsInChildren<IRhythmAttackHitResult>() : new IRhythmAttackHitResult[0];
        parriedHitComponents = parriedHitComponentsTransform.GetComponentsInChildren<IAttackHitResult>();
        commonHitComponents = commonHitComponentsTransform.GetComponentsInChildren<IAttackHitResult>();

        // User is handed to each lifecycle component before OnAwake runs, so subclass setup
        // already sees it assigned.
        foreach (var attackComponent in attackComponents)
        {
            attackComponent.User = User;
        }
        
        OnAwake();
    }
    
    /// <summary>
    /// Subclasses can hook in here; it is called at the end of Awake, after every component array
    /// is filled.
    /// </summary>
    protected virtual void OnAwake()
    {
    }

    /// <summary>
    /// This behaves like the three-argument overload with no timed event, so parry effects and
    /// rhythm hit components receive null.
    /// </summary>
    public virtual AttackResult Perform(Vector2 direction, Action onFinished)
    {
        return Perform(direction, null, onFinished);
    }

    public virtual AttackResult Perform(Vector2 direction, TimedEvent timedEvent, Action onFinished)
    {
        // Example: if the closest beat is 7, nextBeat is 8, and nextBeatDelay is the time
        // remaining until beat 8, which is handed to StartProgress.
        var nextBeat = RhythmContext.BeatSystem.GetClosestBeat() + 1;
        var nextBeatDelay = RhythmContext.BeatSystem.GetTimeToBeat(nextBeat);
        
        // The completion callback combines the caller's onFinished with the OnFinished property
        // and invokes the caller's delegate first. If both are null, the combination is null and
        // nothing runs. Progress starts before the attack resolves, and OnPerform fires only after
        // the attack has resolved.
        actionTimeState.StartProgress(nextBeatDelay, 0.25f,
            () => (onFinished + OnFinished)?.Invoke());

        var result = PerformAttack(direction, timedEvent);
        OnPerform?.Invoke();
        return result;
    }

    /// <summary>
    /// This is the default per-target routine: every target goes through ProcessTarget with
    /// blocking allowed and the given timed event.
    /// </summary>
    protected AttackResult PerformAttack(Vector2 direction, TimedEvent timedEvent, bool dealDamage = true)
    {
        return PerformAttack(direction, (target, a) => ProcessTarget(target, a, blockable: true, timedEvent: timedEvent), dealDamage);
    }
    
    /// <summary>
    /// A zero direction falls back to the character's current facing. The character is turned
    /// before targets are collected, so the shape query and the facing agree. When specifiedTargets
    /// is given, the shape is not queried at all.
    /// </summary>
    protected AttackResult PerformAttack(Vector2 direction, Func<Entity, bool, TargetProcessResult> processTarget, bool dealDamage = true, List<Entity> specifiedTargets = null)
    {
        if (direction == Vector2.zero)
        {
            direction = SpaceUtils.TopDown3DTo2D(characterDirection.Direction);
        }

        characterDirection.FaceDirection(direction.TopDown2DTo3D(), true);
        
        // Entities whose enemy controller is no longer registered with the combat manager are
        // dropped here, whether they came from the shape or from the caller.
        var targets = (specifiedTargets != null ? specifiedTargets.ToArray() : AttackShape.GetTargetsInRange(direction.TopDown2DTo3D()))
            .Where(x => !IsTargetDefeated(x))
            .ToArray();
        
        var targetHits = new List<TargetHit>();
        var executedTargets = new List<Entity>();
                        
        // Lifecycle components see the full filtered target list before any single target is
        // processed.
        foreach (var attackComponent in attackComponents)
        {
            attackComponent.OnPerform(targets);
        }
        
        foreach (var target in targets)
        {
            // A null Hit, as for a target whose active barrier absorbed the blow, adds nothing to
            // targetHits. With ProcessTarget as the routine, Executed carries the crit flag.
            var processResult = processTarget(target, dealDamage);
            if (processResult.Hit != null)
            {
                targetHits.Add(processResult.Hit);
            }
            
            if(processResult.Executed)
            {
                executedTargets.Add(target);
            }
        }

        return new AttackResult(User, targetHits, executedTargets);
    }

    /// <summary>
    /// Only entities with an EnemyController can count as defeated; any other entity is always kept
    /// as a target.
    /// </summary>
    private static bool IsTargetDefeated(Entity entity)
    {
        var enemyController = entity.GetComponent<EnemyController>();
        return enemyController != null &&
               !Singleton<GameplayManager>.GetInstance().CombatManager.RegisteredEnemies.Contains(enemyController);
    }

    /// <summary>
    /// The override is stored in attackHit, which also supplies InitialDamage and performs the
    /// damage hit in ProcessTarget.
    /// </summary>
    public void OverrideDamage(int damage)
    {
        attackHit.OverrideDamage(damage);
    }
    
    public void ClearDamageOverride()
    {
        attackHit.ClearDamageOverride();
    }

    public void OverrideBalanceDamage(int damage)
    {
        attackHit.OverrideBalanceDamage(damage);
    }
    
    public void ClearBalanceDamageOverride()
    {
        attackHit.ClearBalanceDamageOverride();
    }
    
    /// <summary>
    /// Three outcomes are checked in order. First, an active barrier on an enemy shows a hit and
    /// yields no TargetHit. Second, a blockable attack met by a response that can block AttackType
    /// triggers the target's parry. Otherwise damage is dealt if dealDamage is set. The second
    /// value of the returned result is the crit flag, which is false on the first two paths.
    /// </summary>
    protected TargetProcessResult ProcessTarget(Entity target, bool dealDamage = true,
        Action<TargetHit> onSuccessfulHit = null, bool blockable = true, TimedEvent timedEvent = null)
    {
        var attackResponder = target.GetComponent<IAttackResponder>();
        var responded = false;
        TargetHit targetHit = null;
        var critedHit = false;
        // Health is captured before any damage so that defeat can be detected afterwards. A drop
        // from 5 to 0 counts as defeated, while a target already at 0 never does.
        var initialHealth = target.CurrentHealth;

        if (attackResponder != null)
        {
            var response = attackResponder.GetAttackResponse();
            
            EnemyController enemyController = target.GetComponent<EnemyController>();
            EnemyShield targetShield = enemyController == null ? null : enemyController.CombatToolkit.Barrier;
            // A shielded enemy neither parries nor takes damage, and setting responded keeps the
            // damage path below from running.
            if (targetShield != null && targetShield.Active)
            {
                targetShield.ShowHit();
                responded = true;
            }
            else if (blockable && response != null && IsResponseCorrect(response))
            {
                // If the parry action can perform, the enemy turns to the user and performs the
                // full parry toward the user's position. Otherwise only its effects play, with the
                // timed event.
                var parrySuccessAction = target.GetComponentInChildren<ParrySuccessAction>();

                if (parrySuccessAction.CanPerform())
                {
                    enemyController.CharacterDirection.Face(User.transform);
                    parrySuccessAction.Perform(User.transform.position, timedEvent, AttackType);
                }
                else
                {
                    parrySuccessAction.PerformOnlyFX(timedEvent);
                }

                var balance = target.GetComponent<Balance>();
                // Balance loss is scheduled rather than applied here. Bosses lose
                // BossBalanceDamage, while other enemies use the argument-free ScheduleDecrease.
                if (balance != null && enemyController != null && (targetShield == null || !targetShield.Active))
                {
                    if (enemyController.AI.IsBoss)
                    {
                        balance.ScheduleDecrease(BossBalanceDamage);
                    }
                    else
                    {
                        balance.ScheduleDecrease();
                    }
                }

                var enemyDefeated = initialHealth > 0 && !(target.CurrentHealth > 0);

                // The TargetHit is marked as responded. It is reported to the common components
                // first and then to the parried ones.
                targetHit = new TargetHit(target, response, true, false, critedHit, enemyDefeated);

                foreach (var commonHitComponent in commonHitComponents)
                {
                    commonHitComponent.OnHitResult(new[] { targetHit }, enemyDefeated);
                }
                
                foreach (var parriedHitComponent in parriedHitComponents)
                {
                    parriedHitComponent.OnHitResult(new[] { targetHit }, enemyDefeated);
                }
                
                responded = true;
            }
        }

        // This path is reached when there was no responder, the response was missing or could not
        // block AttackType, or the attack was not blockable. With dealDamage false, no hit is
        // performed, but a TargetHit is still built and every component group is notified.
        if (!responded)
        {
            // The crit flag can only become true when a hit is actually performed.
            if (dealDamage && attackHit.PerformHit(target).Crited)
            {
                critedHit = true;
            }
           
            var enemyDefeated = initialHealth > 0 && !(target.CurrentHealth > 0);
            targetHit = new TargetHit(target, null, false, false, critedHit, enemyDefeated);
            
            // Listeners run in this order: common, then successful, then rhythm components, and
            // finally the caller's onSuccessfulHit. The rhythm components get the timed event
            // instead of the defeat flag.
            foreach (var commonHitComponent in commonHitComponents)
            {
                commonHitComponent.OnHitResult(new[] { targetHit }, enemyDefeated);
            }
            
            foreach (var successfulHitComponent in successfulHitComponents)
            {
                successfulHitComponent.OnHitResult(new[] { targetHit }, enemyDefeated);
            }
            
            foreach (var rhythmSuccessfulHitComponent in rhythmSuccessfulHitComponents)
            {
                rhythmSuccessfulHitComponent.OnHitResult(new[] { targetHit }, timedEvent);
            }
            
            onSuccessfulHit?.Invoke(targetHit);
        }

        return new TargetProcessResult(targetHit, critedHit);
    }

    public void Cancel()
    {
        actionTimeState.Cancel();
    }

    /// <summary>
    /// Both range checks rerun the shape query. This overload uses the current facing, and the
    /// other takes an explicit 3D direction.
    /// </summary>
    public bool InRange(Entity target)
    {
        return AttackShape.GetTargetsInRange(characterDirection.Direction).Contains(target);
    }
    
    public bool InRange(Entity target, Vector3 direction)
    {
        return AttackShape.GetTargetsInRange(direction).Contains(target);
    }

    public bool IsInProgress()
    {
        return actionTimeState.InProgress;
    }

    /// <summary>
    /// Every attack derived from this base reports itself as not ranged.
    /// </summary>
    public bool IsRanged() => false;

    /// <summary>
    /// The response itself decides whether it blocks this subclass's AttackType.
    /// </summary>
    public bool IsResponseCorrect(AttackResponse attackResponse)
    {
        return attackResponse.CanBlockAttackType(AttackType);
    }

    /// <summary>
    /// This carries one target's outcome back to PerformAttack, and ProcessTarget fills Executed
    /// with whether the hit crited.
    /// </summary>
    protected class TargetProcessResult
    {
        public TargetHit Hit { get; }
        public bool Executed { get; }

        public TargetProcessResult(TargetHit hit, bool executed)
        {
            Hit = hit;
            Executed = executed;
        }
    }
}
