/*
 * Generic base for enemy melee sequence actions. Subclasses supply only how the wrapped attack
 * action is prepared and performed. The first window-close step calls PrepareAttack, wraps the
 * action in a CustomMeleeDestructibleAttack built from its range, obstacle, response and interrupt
 * callbacks, and registers that wrapper with the combat manager. The second step is empty.
 * Interrupt and InterruptAtEvent cancel the action and unregister whatever wrapper the field
 * currently holds.
 */
using JetBrains.Annotations;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;

namespace EnemySequencesSystem
{
    /// <summary>
    /// The constraint supplies the members the base reads from the attack action: User, AttackType,
    /// range and response checks, obstacles and the interrupt calls.
    /// </summary>
    public abstract class MeleeAttackSequenceAction<TAttackAction> : EnemySequenceAction
        where TAttackAction : class, IHasUser, IMeleeDestructionAttack, IInterruptableAction, IHasAttackType, IAttackRange, IAttackBlockable, IInterruptableAttack
    {
        private readonly SequenceActionBeatProgression beatProgression = new();
        protected readonly TAttackAction attackAction;
        private readonly CombatManager combatManager;
        /// <summary>
        /// Set in the first step; every run of that step builds and stores a new wrapper.
        /// </summary>
        private CombatManager.IMeleeDestructibleAttack combatManagerAttack;

        public MeleeAttackSequenceAction(TAttackAction attackAction, CombatManager combatManager,
            TimedEventsQueue timedEventsQueue) : base(null)
        {
            this.attackAction = attackAction;
            this.combatManager = combatManager;

            beatProgression.AddAction((EnemySequenceAction.UpdateStateParams updateParams) =>
            {
                PrepareAttack(updateParams.TimedEvent);

                // The perform callback works out the direction to the player inside itself, so the
                // direction comes from positions at the moment the manager resolves the attack,
                // not at registration.
                combatManagerAttack = new CombatManager.CustomMeleeDestructibleAttack(attackAction.User, attackAction.AttackType, 
                    (timedEvent, playerPerformedInput, attackResponse, time) =>
                {
                    return PerformAttack(timedEvent, GetToPlayerDir(), playerPerformedInput, 
                        attackResponse, time);
                },
                    attackAction.IsTargetInRange,
                    (UnityEngine.Vector2 direction) => { return attackAction.GetObstaclesToDestroy(direction); },
                    attackAction.IsResponseCorrect,
                    InterruptAtEvent);
                // Registered only after PrepareAttack has run for this window.
                combatManager.RegisterMeleeDestructionAttack(combatManagerAttack);
            });
            beatProgression.AddAction((() => {}));
        }

        protected abstract void PrepareAttack(TimedEvent timedEvent);

        protected abstract CombatManager.IMeleeDestructibleAttack.AttackResult PerformAttack(
            TimedEvent timedEvent, UnityEngine.Vector2 direction, bool playerPerformedInput,
            AttackResponse attackResponse, double time);

        public override void Init(TimedEvent timedEvent, SequenceControllerPreviousActionInfo previousActionInfo)
        {
        }

        public override void Interrupt()
        {
            attackAction.Interrupt(null);
            combatManager.UnregisterMeleeDestructionAttack(combatManagerAttack);
        }

        /// <summary>
        /// Passed to the wrapper as its interrupt callback. It unregisters before cancelling, the
        /// opposite order to Interrupt.
        /// </summary>
        private void InterruptAtEvent(TimedEvent timedEvent)
        {
            combatManager.UnregisterMeleeDestructionAttack(combatManagerAttack);
            attackAction.InterruptAtEvent(timedEvent);
        }
        
        public override SequenceActionStateUpdateResult WindowCloseUpdateState(
            EnemySequenceAction.UpdateStateParams updateStateParams)
        {
            return beatProgression.PerformNextAction(updateStateParams);
        }

        /// <summary>
        /// Takes the vector from enemy to player, converts it with TopDown3DTo2D and scales it to
        /// unit length; if the two positions coincide, Unity's normalized gives a zero vector.
        /// </summary>
        private UnityEngine.Vector2 GetToPlayerDir()
        {
            return (combatManager.Player.transform.position - attackAction.User.transform.position).TopDown3DTo2D().normalized;
        }
    }
}
