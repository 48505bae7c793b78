/*
 * Adapts a grenade throw attack into a sequence step. The constructor queues two steps, prepare
 * then perform, in a SequenceActionBeatProgression, and each window close asks it to run its next
 * step and report the result. Beats only trigger the visual preparation, and Init does nothing.
 * With no extended finish, a following step does not wait on this one.
 */
using EnemyAISystems;

namespace EnemySequencesSystem
{
	public class GrenadeThrowAttackSequenceAction : EnemySequenceAction
	{
		private GrenadeThrowAttackAction grenadeThrowAttackAction;
		private SequenceActionBeatProgression beatProgression;

		public GrenadeThrowAttackSequenceAction(GrenadeThrowAttackAction grenadeThrowAttackAction) : base(null)
		{
			this.grenadeThrowAttackAction = grenadeThrowAttackAction;
			this.beatProgression = new SequenceActionBeatProgression();
			beatProgression.AddAction((UpdateStateParams updateParams) => grenadeThrowAttackAction.Prepare(updateParams.TimedEvent));
			beatProgression.AddAction((UpdateStateParams updateParams) => grenadeThrowAttackAction.Perform(updateParams.TimedEvent));
		}

		public override void Init(TimedEvent timedEvent, SequenceControllerPreviousActionInfo previousActionInfo)
		{
		}

		public override void Interrupt()
		{
			grenadeThrowAttackAction.Interrupt(null);
		}

		public override void OnBeat(TimedEvent timedEvent)
		{
			grenadeThrowAttackAction.VisualPrepare(timedEvent);
		}

        public override SequenceActionStateUpdateResult WindowCloseUpdateState(UpdateStateParams updateStateParams)
		{
			return beatProgression.PerformNextAction(updateStateParams);
		}
	}
}
