/*
 * Turns an enemy double light attack into a two-step sequence action that runs through the combat
 * manager's list of time-window light attacks. The constructor builds one
 * TimeWindowEnemyLightAttack, and every later call uses that same object. At the first window
 * close the attack is prepared and registered, and at the second nothing happens. Kicks,
 * interrupts and beat visuals all go back to the wrapped attack action, and each one that cancels
 * the attack also removes that same registration.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using MibeNo.CharacterActionsSystem;

namespace EnemySequencesSystem
{
    public class LightAttackDoubleSequenceAction : EnemySequenceAction
    {
        private readonly SequenceActionBeatProgression beatProgression = new();
        private readonly EnemyLightAttackDoubleAction attackAction;
        private readonly CombatManager combatManager;
        private CombatManager.IMeleeDestructibleAttack combatManagerAttack;
        private TimeWindowEnemyLightAttack timeWindowAttack;

        public LightAttackDoubleSequenceAction(EnemyLightAttackDoubleAction attackAction, CombatManager combatManager,
            TimedEventsQueue timedEventsQueue) : base(null)
        {
            this.attackAction = attackAction;
            this.combatManager = combatManager;

            // Needs an EnemyController on the attack's User when the object is built. The two
            // lambdas call the action's dash and plain perform methods with fixed extra flag
            // values, so the manager passes in only timing, direction and response data.
            timeWindowAttack = new TimeWindowEnemyLightAttack(attackAction.User.GetComponent<EnemyController>(),
                attackAction.MinDistanceFromTarget,
                attackAction.PreferredDashDistanceWithTarget,
                (timedEvent, direction, playerPerformedInput, attackResponse, time) => attackAction.PerformWithDash(
                    timedEvent, direction, playerPerformedInput, attackResponse, time, false, true),
                (target, timedEvent, direction, playerPerformedInput, attackResponse, time) => attackAction.Perform(
                    target, timedEvent, direction, playerPerformedInput, attackResponse, time, false),
                attackAction.GetObstaclesToDestroy, InterruptByKick, true);

            // First window close. The attack is prepared first, then made known to the combat
            // manager.
            beatProgression.AddAction((EnemySequenceAction.UpdateStateParams updateParams) =>
            {
                PrepareAttack(updateParams.TimedEvent);

                combatManager.RegisterEnemyLightAttack(timeWindowAttack);
            });
            // An empty step that holds the action open for one more window close; the call after
            // it reports the progression as finished.
            beatProgression.AddAction(() => { });
        }

        public override void Init(TimedEvent timedEvent, SequenceControllerPreviousActionInfo previousActionInfo)
        {
        }

        /// <summary>
        /// Cancels without any specific event and removes the registration made in the first step.
        /// </summary>
        public override void Interrupt()
        {
            attackAction.Interrupt(null);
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
            // Acts only while the manager still lists this attack. Otherwise the kick is ignored
            // and no stagger is performed.
            if (combatManager.RegisteredEnemyLightAttacks.Contains(timeWindowAttack))
            {
                InterruptAtEvent(timedEvent);

                attackAction.User.GetComponent<EnemyController>().StaggerAction.Perform();
            }
        }

        /// <summary>
        /// Used only by the kick path. It cancels at the given event and then unregisters.
        /// </summary>
        private void InterruptAtEvent(TimedEvent timedEvent)
        {
            attackAction.InterruptAtEvent(timedEvent);
            combatManager.UnregisterEnemyLightAttack(timeWindowAttack);
        }
    }
}
