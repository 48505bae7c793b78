/*
 * Resolves one attack against a list of targets. PerformAttack uses the given response, or asks
 * each target's responder, and checks whether it blocks this attack type. A correct response
 * triggers a parry action and may schedule a balance decrease on the attacking user. A wrong or
 * missing one goes through PerformHit, which either executes the target or deals damage, directly
 * or through the first override that applies. Every target yields a TargetHit, and each
 * IAttackHitResult in the children receives the whole list. Damage and balance damage can be
 * overridden at runtime and restored to the values captured in Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

public class AttackHit : MonoBehaviour, IValueProvider<AttackHit>
{
    [SerializeField] private AttackType attackType;
    [SerializeField] private int damage = 1;
    public bool UserBalanceDecreaseOnParry => userBalanceDecreaseOnParry;
    /// <summary>
    /// Passed to the parry actions as their light-parry flag, both for a full parry and for effects
    /// only.
    /// </summary>
    [SerializeField] private bool isConsideredLightParry = false;
    [SerializeField] private int balanceDamage;
    /// <summary>
    /// When true, and allowBalanceDecrease is set and the response deflects this attack type
    /// without dodging, a correct player response costs the attacking user balance;
    /// SetLoseBalanceOnParried changes it.
    /// </summary>
    [SerializeField] private bool userBalanceDecreaseOnParry = true;
    [field: SerializeField] public GameObject User {get; private set;}

    /// <summary>
    /// Collected in Awake from this object and its children; PerformHit uses the first one whose
    /// CanApply accepts the target.
    /// </summary>
    private IAttackHitOverride[] attackOverrides;
    private IAttackHitResult[] attackHitResults;

    public class PerformHitResult
    {
        public bool Executed { get; }

        public bool Crited { get; }

        public PerformHitResult(bool executed, bool crited)
        {
            Executed = executed;
            Crited = crited;
        }
    }

    public class Result
    {
        public GameObject User { get; }
        public IReadOnlyList<TargetHit> TargetHits { get; }

        public IReadOnlyList<Entity> ExecutedTargets { get; }

        /// <summary>
        /// Left false by the constructor; callers may set it afterwards.
        /// </summary>
        public bool IsPartOfDoubleAttack { get; set; }

        public bool DealDamage { get; }

        public Result(GameObject user, IReadOnlyList<TargetHit> targetHits, IReadOnlyList<Entity> executedTargets, bool dealDamage)
        {
            User = user;
            TargetHits = targetHits;
            ExecutedTargets = executedTargets;
            DealDamage = dealDamage;
        }
    }

    private int initialDamage = 0;
    private int initialBalanceDamage = 0;

    public int InitialDamage => initialDamage;
    public int InitialBalanceDamage => initialBalanceDamage;


    private void Awake()
    {
        // Captured before any override can run, so the Clear methods restore the inspector values.
        initialDamage = damage;
        initialBalanceDamage = balanceDamage;

        attackOverrides = GetComponentsInChildren<IAttackHitOverride>();

        attackHitResults = GetComponentsInChildren<IAttackHitResult>();
    }

    public int Damage => damage;
    public int BalanceDamage => balanceDamage;

    public void OverrideDamage(int damage)
    {
        this.damage = damage;
    }

    public void ClearDamageOverride()
    {
        damage = initialDamage;
    }

    public void OverrideBalanceDamage(int damage)
    {
        balanceDamage = damage;
    }

    public void ClearBalanceDamageOverride()
    {
        balanceDamage = initialBalanceDamage;
    }

    public AttackType AttackType => attackType;

    public Result PerformAttack(IReadOnlyList<Entity> targets, TimedEvent timedEvent, AttackResponse attackResponse = null, bool dealDamage = true, bool allowBalanceDecrease = true, bool useHitFX = true)
    {
        List<Entity> overriddenTargets = new List<Entity>();
        List<Entity> executedTargets = new List<Entity>();
        List<TargetHit> targetHits = new List<TargetHit>();

        // Targets are copied into a list and handled in order; a target listed twice is resolved
        // twice and gets two TargetHits.
        foreach (var target in targets)
        {
            overriddenTargets.Add(target);
        }

        foreach (var target in overriddenTargets)
        {
            // An explicit attackResponse applies to every target. Only when it is null is each
            // target's IAttackResponder asked, and a target without one gives null, which counts
            // as incorrect.
            var targetResponse = attackResponse;

            if (targetResponse == null)
            {
                targetResponse = target.GetComponent<IAttackResponder>()?.GetAttackResponse();
            }

            bool is_response_correct = IsResponseCorrect(targetResponse);

            var targetEnemy = target.GetComponent<EnemyController>();

            bool loseBalance = false;
            bool crited = false;

            // Health is read before resolving, so only a target alive beforehand counts as killed;
            // 2 to 0 is a kill, while 0 to 0 is not.
            var initialHealth = target.CurrentHealth;

            if (is_response_correct)
            {
                var parry = target.GetComponentInChildren<ParrySuccessAction>();

                // A target with an EnemyController gets a full parry when it can perform one, and
                // otherwise only the parry effects.
                if (targetEnemy != null)  // parrying enemy
                {
                    if (parry.CanPerform())
                    {
                        parry.Perform(User.transform.position, timedEvent, attackType, null, isConsideredLightParry);
                    }
                    else
                    {
                        parry.PerformOnlyFX(timedEvent, isConsideredLightParry);
                    }
                }
                else  // dodging player
                {
                    // A non-enemy target runs the parry only if it has a Parry component in its
                    // children and its response was not a dodge.
                    if (target.GetComponentInChildren<Parry>() != null && !targetResponse.Dodge)
                    {
                        if (parry.CanPerform())
                        {
                            parry.Perform(User.transform.position, timedEvent, attackType, null, isConsideredLightParry);
                        }
                        else
                        {
                            parry.PerformOnlyFX(timedEvent, isConsideredLightParry);
                        }
                    }

                    if (userBalanceDecreaseOnParry && allowBalanceDecrease && targetResponse.CanDeflectAttackType(attackType) && !targetResponse.Dodge)
                    {
                        var user = User.GetComponent<Entity>();
                        Balance balance = user.GetComponent<Balance>();
                        CombatToolkit enemyToolkit = user.GetComponent<EnemyController>()?.CombatToolkit;

                        if (balance != null)
                        {
                            // The decrease is skipped when the user is an enemy whose barrier is
                            // active. loseBalance, reported as deflected, is still set even if no
                            // decrease was scheduled.
                            if (enemyToolkit == null || enemyToolkit.Barrier == null || !enemyToolkit.Barrier.Active)
                            {
                                balance.ScheduleDecrease();
                            }
                        }

                        loseBalance = true;
                    }
                }
            }
            else
            {
                // Reached when the response is missing or does not block this attack type.
                var hitResult = PerformHit(target, dealDamage);

                if (hitResult.Executed)
                {
                    executedTargets.Add(target);
                }

                if (hitResult.Crited)
                {
                    crited = true;
                }
            }

            // Checked for both branches, so a parried target can also be reported as killed if its
            // health reached zero.
            bool killed = initialHealth > 0 && target.CurrentHealth <= 0;

            targetHits.Add(new TargetHit(target, targetResponse, correctResponse: is_response_correct, deflected: loseBalance, critical: crited,
            killed: killed));
        }

        // Runs once after all targets, with the full list and the FX flag, even when the list is
        // empty.
        Array.ForEach(attackHitResults, x => x.OnHitResult(targetHits, useHitFX));

        var result = new Result(User, targetHits, executedTargets, dealDamage);

        return result;
    }

    /// <summary>
    /// Execution takes priority: a living target whose IExecutable allows it is executed, with a
    /// force pointing from user to target, and takes no damage. Otherwise an entity found on it or
    /// its children is damaged, if dealDamage is true, directly or through an override.
    /// </summary>
    public PerformHitResult PerformHit(Entity target, bool dealDamage = true)
    {
        Vector3 distance = target.transform.position - User.transform.position;
        // Points from target to user; it is negated below, so the damage force also points away
        // from the user.
        Vector3 dir = (User.transform.position - target.transform.position).normalized;

        bool executed = false;
        bool crited = false;

        var executable = target.GetComponent<IExecutable>();

        if (executable != null && target.CurrentHealth > 0 && executable.CheckCanExecute())
        {
            executable.Execute(attackForce: SpaceUtils.TopDown3DTo2D(distance).normalized);
            executed = true;
        }
        else
        {
            var damagable = target.GetComponentInChildren<Entity>();

            if (damagable != null && dealDamage)
            {
                var attackOverride = attackOverrides.FirstOrDefault(x => x.CanApply(damagable));

                // Direct (no interception -> shield, barrier, etc.)
                if (attackOverride == null)
                {
                    damagable.DealDamage(damage, attackForce: -SpaceUtils.TopDown3DTo2D(dir).normalized, stagger: true);

                    // Balance is reduced only on direct hits, not when an override intercepts the
                    // damage.
                    var balance = damagable.GetComponent<Balance>();  // Decrease balance of not guarded player

                    if (balance != null)
                    {
                        balance.Decrease(balanceDamage, null);
                    }
                }
                // Overriden (intercepted)
                else
                {
                    attackOverride.DealDamage(damagable, damage);
                    // Here crited only marks that an override handled the damage.
                    crited = true;
                }
            }
        }

        return new PerformHitResult(executed, crited);
    }

    public bool IsResponseCorrect(AttackResponse attackResponse)
    {
        // A null response is never correct.
        return attackResponse != null && attackResponse.CanBlockAttackType(attackType);
    }

    /// <summary>
    /// Returns itself, so the component can serve directly as its own value provider.
    /// </summary>
    public AttackHit GetValue() => this;

    public void SetLoseBalanceOnParried(bool loseBalance)
    {
        this.userBalanceDecreaseOnParry = loseBalance;
    }
}
