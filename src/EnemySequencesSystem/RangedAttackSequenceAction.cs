/*
 * Generic sequence action for enemy ranged attacks. The caller passes in the code that actually
 * fires the shot. At the first window close the attack is prepared and a
 * CustomRangedDestructibleAttack is registered with the combat manager, and at the second window
 * close nothing happens. Beat visuals call VisualPrepare. Both interrupt paths cancel the action
 * and unregister the wrapper.
 */
using System;
using JetBrains.Annotations;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;

namespace EnemySequencesSystem
{
    public class RangedAttackSequenceAction<TAttack> : EnemySequenceAction where TAttack : IHasUser, IHasAttackType,
        IAttackBlockable, IInterruptableAction, IOneBeatAction, IInterruptableAttack
    {
        private readonly SequenceActionBeatProgression beatProgression = new();
        protected readonly TAttack attackAction;
        private readonly CombatManager combatManager;
        /// <summary>
        /// Holds the wrapper from the latest first step, so both interrupt paths unregister it.
        /// </summary>
        private CombatManager.IRangedDestructibleAttack combatManagerAttack;

        /// <summary>
        /// performAttack turns the attack plus direction, input flag, response and time into the
        /// manager's result type. The shoot definitions supply it, so this class never calls a
        /// Perform method itself.
        /// </summary>
        public RangedAttackSequenceAction(TAttack attackAction,
            Func<TAttack, TimedEvent, UnityEngine.Vector2, bool, AttackResponse, double,
                CombatManager.IRangedDestructibleAttack.AttackResult> performAttack, CombatManager combatManager) :
            base(null)
        {
            this.attackAction = attackAction;
            this.combatManager = combatManager;

            beatProgression.AddAction((EnemySequenceAction.UpdateStateParams updateParams) =>
            {
                PrepareAttack(updateParams.TimedEvent);

                // The direction is computed when the manager calls the callback, so the shot aims
                // at where the player is at resolution.
                combatManagerAttack = new CombatManager.CustomRangedDestructibleAttack(attackAction.User,
                    (timedEvent, playerPerformedInput, attackResponse, time) =>
                    {
                        return performAttack(attackAction, timedEvent, 
                            GetToPlayerDir(), playerPerformedInput, attackResponse, time);
                    },
                    // The shot is aimed at the player when it resolves, so there is no range limit.
                    _ => true, attackAction.AttackType, attackAction.IsResponseCorrect, InterruptAtTimedEvent);
                combatManager.RegisterRangedDestructionAttack(combatManagerAttack);
            });
            beatProgression.AddAction((() => { }));
        }

        public override void Init(TimedEvent timedEvent, SequenceControllerPreviousActionInfo previousActionInfo)
        {
        }

        public override void Interrupt()
        {
            // Unregisters first, then calls InterruptSequenceAction, not Interrupt.
            combatManager.UnregisterRangedDestructionAttack(combatManagerAttack);
            attackAction.InterruptSequenceAction();
        }

        private void InterruptAtTimedEvent(TimedEvent timedEvent)
        {
            attackAction.InterruptAtEvent(timedEvent);
            combatManager.UnregisterRangedDestructionAttack(combatManagerAttack);
        }
        
        public override SequenceActionStateUpdateResult WindowCloseUpdateState(
            EnemySequenceAction.UpdateStateParams updateStateParams)
        {
            return beatProgression.PerformNextAction(updateStateParams);
        }

        /// <summary>
        /// Unit-length vector from enemy to player after TopDown3DTo2D; it is zero if the two
        /// positions match.
        /// </summary>
        private UnityEngine.Vector2 GetToPlayerDir()
        {
            return (combatManager.Player.transform.position - attackAction.User.transform.position).TopDown3DTo2D()
                .normalized;
        }

        protected void PrepareAttack(TimedEvent timedEvent)
        {
            attackAction.Prepare(timedEvent);
        }

        public override void OnBeat(TimedEvent timedEvent)
        {
            attackAction.VisualPrepare(timedEvent);
        }
    }
}
