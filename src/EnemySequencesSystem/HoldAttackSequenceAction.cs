/*
 * Runs a hold-type enemy attack inside a sequence. Scheduling stores the start event, and the
 * start beat shows an incoming-attack warning for the event after it. The first window close
 * interrupts character actions, performs the attack and shows the warning again. Every window
 * close reports the attack's main-part and clash state back to the sequence.
 */
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using Utility;

namespace EnemySequencesSystem
{
    public class HoldAttackSequenceAction<THoldAttack> : EnemySequenceAction where THoldAttack : IEnemyHoldAttack
    {
        public HoldAttackAction<THoldAttack> AttackAction { get; }
        public CharacterActions CharacterActions { get; }
        private TimedEventsQueue TimedEventsQueue { get; }
        /// <summary>
        /// Counts window closes. It is never reset here, so the start branch below runs once per
        /// instance.
        /// </summary>
        private int beatCount;
        /// <summary>
        /// Set by OnSchedule. OnBeat reacts only to this event.
        /// </summary>
        private TimedEvent initialTimedEvent;

        public HoldAttackSequenceAction(HoldAttackAction<THoldAttack> attackAction, CharacterActions characterActions, TimedEventsQueue timedEventsQueue) : base(null)
        {
            this.AttackAction = attackAction;
            this.CharacterActions = characterActions;
            this.TimedEventsQueue = timedEventsQueue;
        }
        
        public override void Init(TimedEvent timedEvent, SequenceControllerPreviousActionInfo previousActionInfo)
        {
        }

        public override SequenceActionStateUpdateResult WindowCloseUpdateState(UpdateStateParams updateStateParams)
        {
            if (beatCount == 0)
            {
                CharacterActions.InterruptAllActions(AttackAction);
                AttackAction.Perform(updateStateParams.TimedEvent, null);
                AttackAction.Attack.ShowIncomingAttackWarning(TimedEventsQueue.TimedEvents.GetNextItem(updateStateParams.TimedEvent));
            }
            
            ++beatCount;

            // The first flag is true once MainPartInProgress is false. The second mirrors
            // ClashEngaged.
            return new SequenceActionStateUpdateResult(!AttackAction.Attack.MainPartInProgress, AttackAction.Attack.ClashEngaged);
        }

        public override void OnBeat(TimedEvent timedEvent)
        {
            if (timedEvent == initialTimedEvent)
            {
                AttackAction.Attack.ShowIncomingAttackWarning(TimedEventsQueue.TimedEvents.GetNextItem(timedEvent));
            }
        }

        public override void Interrupt()
        {
            AttackAction.Interrupt(null);
        }

        public override void OnSchedule(TimedEvent startEvent)
        {
            base.OnSchedule(startEvent);
            initialTimedEvent = startEvent;
        }
    }
}
