/*
 * Steps a multi-beat hold attack one action per call: each call runs the action at the counter and
 * then advances the counter.
 */
using System;

public partial class CombatManager
{
    public class HoldAttackRoutine
    {
        /// <summary>
        /// With four actions, registration runs index 0 (counter 1), and three updates run indexes
        /// 1 to 3. The counter then reaches 4, which makes this true.
        /// </summary>
        public bool Finished => this.beatCounter >= this.beatActions.Length;
        /// <summary>
        /// True after exactly one step, meaning the next update runs the second action;
        /// GrabAttackEngagePresent reads it.
        /// </summary>
        public bool NextUpdateIsEngage => this.beatCounter == 1;
        public IEnemyHoldAttack Attack { get; }
        public Action OnFinished { get; }
        private readonly Action<HoldAttackRoutineStepContext>[] beatActions;
        private readonly Action<TimedEvent> interruptAtEvent;
        private int beatCounter;
        public HoldAttackRoutine(IEnemyHoldAttack attack, Action<HoldAttackRoutineStepContext>[] beatActions, Action<TimedEvent> interruptAtEvent, Action onFinished)
        {
            Attack = attack;
            this.beatActions = beatActions;
            this.interruptAtEvent = interruptAtEvent;
            OnFinished = onFinished;
        }

        public void PerformStepAndUpdateCounter(HoldAttackRoutineStepContext stepContext)
        {
            // Calling this after Finished indexes past the array and throws; CombatManager removes
            // routines once they are Finished.
            this.beatActions[this.beatCounter].Invoke(stepContext);
            this.beatCounter++;
        }

        public void InterruptAtEvent(TimedEvent timedEvent)
        {
            this.interruptAtEvent?.Invoke(timedEvent);
        }
    }
}
