/*
 * Turns a single enemy light attack into a two-step sequence action. It keeps one
 * TimeWindowEnemyLightAttack for its whole life. At the first window close it prepares the attack
 * and registers it with the combat manager, and at the second it does nothing. Interrupts and
 * kicks cancel the wrapped attack action and unregister that same object.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using MibeNo.CharacterActionsSystem;

namespace EnemySequencesSystem
{
    public class LightAttackSequenceAction : EnemySequenceAction
    {
        private readonly SequenceActionBeatProgression beatProgression = new();
        private readonly EnemyLightAttackAction attackAction;
        private readonly CombatManager combatManager;
        private CombatManager.IMeleeDestructibleAttack combatManagerAttack;
        private TimeWindowEnemyLightAttack timeWindowAttack;

        public LightAttackSequenceAction(EnemyLightAttackAction attackAction, CombatManager combatManager,
            TimedEventsQueue timedEventsQueue) : base(null)
        {
            this.attackAction = attackAction;
            this.combatManager = combatManager;

            // Unlike the double action, this passes the action's PerformWithDash and Perform
            // methods directly, with false as the final argument. Needs an EnemyController on User
            // when constructed.
            timeWindowAttack = new TimeWindowEnemyLightAttack(attackAction.User.GetComponent<EnemyController>(),
                attackAction.MinDistanceFromTarget,
                attackAction.PreferredDashDistanceWithTarget,
                attackAction.PerformWithDash,
                attackAction.Perform,
                attackAction.GetObstaclesToDestroy, InterruptByKick, false);

            // Prepares the attack before registering it, so the manager only sees it after the
            // attack action's Prepare has run.
            beatProgression.AddAction((EnemySequenceAction.UpdateStateParams updateParams) =>
            {
                PrepareAttack(updateParams.TimedEvent);

                combatManager.RegisterEnemyLightAttack(timeWindowAttack);
            });
            // An empty second step; after it, PerformNextAction reports completion.
            beatProgression.AddAction(() => { });
        }

        /// <summary>
        /// No setup is needed here; the work starts in the first window-close step.
        /// </summary>
        public override void Init(TimedEvent timedEvent, SequenceControllerPreviousActionInfo previousActionInfo)
        {
        }

        public override void Interrupt()
        {
            attackAction.Interrupt(null);
            combatManager.UnregisterEnemyLightAttack(timeWindowAttack);
        }

        /// <summary>
        /// Reached only from a kick: cancels at that event and removes the registration.
        /// </summary>
        private void InterruptAtEvent(TimedEvent timedEvent)
        {
            attackAction.InterruptAtEvent(timedEvent);
            combatManager.UnregisterEnemyLightAttack(timeWindowAttack);
        }

        public override SequenceActionStateUpdateResult WindowCloseUpdateState(
            EnemySequenceAction.UpdateStateParams updateStateParams)
        {
            return beatProgression.PerformNextAction(updateStateParams);
        }

        public override void OnBeat(TimedEvent timedEvent)
        {
            attackAction.VisualPrepare(timedEvent);
        }

        protected void PrepareAttack(TimedEvent timedEvent)
        {
            attackAction.Prepare(timedEvent);
        }

        private void InterruptByKick(TimedEvent timedEvent)
        {
            // A kick counts only while the attack is in the manager's registered list, so the
            // stagger below happens only then.
            if (combatManager.RegisteredEnemyLightAttacks.Contains(timeWindowAttack))
            {
                InterruptAtEvent(timedEvent);

                attackAction.User.GetComponent<EnemyController>().StaggerAction.Perform();
            }
        }
    }
}
