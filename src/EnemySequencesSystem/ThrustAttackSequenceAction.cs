/*
 * Melee sequence actions for the single and double thrust attacks. Each forwards preparation and
 * beat visuals to its action and wraps the target hits from Perform for the combat manager. The
 * two classes differ only in which arguments their Perform calls receive.
 */
using JetBrains.Annotations;
using MibeNo.CharacterActionsSystem;

namespace EnemySequencesSystem
{
    public class ThrustAttackSequenceAction : MeleeAttackSequenceAction<ThrustAttackAction>
    {
        public ThrustAttackSequenceAction(ThrustAttackAction attackAction, CombatManager combatManager,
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
    
    /// <summary>
    /// Binds the melee base to EnemyThrustAttackDoubleAction.
    /// </summary>
    public class ThrustAttackDoubleSequenceAction : MeleeAttackSequenceAction<EnemyThrustAttackDoubleAction>
    {
        public ThrustAttackDoubleSequenceAction(EnemyThrustAttackDoubleAction attackAction, CombatManager combatManager,
            TimedEventsQueue timedEventsQueue) : base(attackAction, combatManager, timedEventsQueue)
        {
        }
        
        protected override CombatManager.IMeleeDestructibleAttack.AttackResult PerformAttack(TimedEvent timedEvent,
            UnityEngine.Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time)
        {
            // This Perform takes direction first and receives playerPerformedInput but not time.
            return new CombatManager.IMeleeDestructibleAttack.AttackResult(attackAction
                .Perform(direction, timedEvent, playerPerformedInput, attackResponse).TargetHits);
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
