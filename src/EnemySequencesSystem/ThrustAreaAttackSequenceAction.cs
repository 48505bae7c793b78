/*
 * Two melee sequence actions for area attacks. Both prepare, show beat visuals and perform through
 * the wrapped action, then wrap the target hits for the combat manager. Their Perform receives
 * only the event and response, so the base's direction, input flag and time are dropped.
 */
using JetBrains.Annotations;
using MibeNo.CharacterActionsSystem;

namespace EnemySequencesSystem
{
    /// <summary>
    /// Binds the melee base to AreaAttackAction; registration and interrupts come from the base.
    /// </summary>
    public class ThrustAreaAttackSequenceAction : MeleeAttackSequenceAction<AreaAttackAction>
    {
        public ThrustAreaAttackSequenceAction(AreaAttackAction attackAction, CombatManager combatManager,
            TimedEventsQueue timedEventsQueue) : base(attackAction, combatManager, timedEventsQueue)
        {
        }

        protected override CombatManager.IMeleeDestructibleAttack.AttackResult PerformAttack(TimedEvent timedEvent,
            UnityEngine.Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time)
        {
            // Direction, playerPerformedInput and time are ignored; the area attack's own Perform
            // chooses its targets.
            return new CombatManager.IMeleeDestructibleAttack.AttackResult(attackAction.Perform(timedEvent, attackResponse)
                .TargetHits);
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
    /// Binds the same melee base to RangedAreaAttackAction, so it registers as a melee destructible
    /// attack and uses that action's IsTargetInRange.
    /// </summary>
    public class RangedAreaAttackSequenceAction : MeleeAttackSequenceAction<RangedAreaAttackAction>
    {
        public RangedAreaAttackSequenceAction(RangedAreaAttackAction attackAction, CombatManager combatManager,
            TimedEventsQueue timedEventsQueue) : base(attackAction, combatManager, timedEventsQueue)
        {
        }

        protected override CombatManager.IMeleeDestructibleAttack.AttackResult PerformAttack(TimedEvent timedEvent,
            UnityEngine.Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time)
        {
            // As above, it uses only the timed event and response.
            return new CombatManager.IMeleeDestructibleAttack.AttackResult(attackAction.Perform(timedEvent, attackResponse)
                .TargetHits);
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
