/*
 * Idle step with a definition asset that creates a new instance each time. It reacts only to
 * window closes, and ignores beats, start and interruption.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
	[CreateAssetMenu(menuName = SOMenuName + "Wait")]
	public class WaitSequenceActionDefinition : EnemyActionDefinition
	{
		public override EnemySequenceAction CreateAction(CombatToolkit combatToolkit)
		{
			return new WaitSequenceAction();
		}
	}

	public class WaitSequenceAction : EnemySequenceAction
	{
		private int beatCount;

		public WaitSequenceAction() : base(null)
		{
		}

		public override void Init(TimedEvent timedEvent, SequenceControllerPreviousActionInfo previousActionInfo)
		{
		}

		public override void Interrupt()
		{
		}

		public override SequenceActionStateUpdateResult WindowCloseUpdateState(UpdateStateParams updateStateParams)
		{
			// beatCount starts at 0. The first window close raises it to 1 and reports a certain
			// finish by the next beat, so the controller books the following step. The next close
			// reports ready.
			if (beatCount == 1)
				return new SequenceActionStateUpdateResult(true, false);
			beatCount++;
			return new SequenceActionStateUpdateResult(false, true);
		}

		public override void OnBeat(TimedEvent timedEvent)
		{
		}
	}
}
