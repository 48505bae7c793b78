/*
 * Melee sequence action for the sweep attack. It forwards preparation, beat visuals and performing
 * to the SweepAttackAction and wraps the resulting target hits for the combat manager.
 */
using JetBrains.Annotations;
using MibeNo.CharacterActionsSystem;

namespace EnemySequencesSystem
{
    public class SweepAttackSequenceAction : MeleeAttackSequenceAction<SweepAttackAction>
    {
        public SweepAttackSequenceAction(SweepAttackAction attackAction, CombatManager combatManager,
            TimedEventsQueue timedEventsQueue) : base(attackAction, combatManager, timedEventsQueue)
        {
        }
        
        protected override CombatManager.IMeleeDestructibleAttack.AttackResult PerformAttack(TimedEvent timedEvent,
            UnityEngine.Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time)
        {
            // Forwards direction and time; playerPerformedInput is unused.
            return new CombatManager.IMeleeDestructibleAttack.AttackResult(attackAction
                .Perform(timedEvent, direction, attackResponse, time).TargetHits);
        }

        public override void OnBeat(TimedEvent timedEvent)
        {
            attackAction.VisualPrepare(timedEvent);
        }

        protected override void PrepareAttack(TimedEvent timedEvent)
        {
            attackAction.Prepare(timedEvent);
        }
    }
}
