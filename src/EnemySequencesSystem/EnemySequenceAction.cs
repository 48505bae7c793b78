/*
 * Defines the contract for one step of an enemy's action sequence, plus the small value types
 * passed around it. A controller calls Init when the step becomes current, OnBeat on beats, and
 * WindowCloseUpdateState at each timing window close. The returned result says either that the
 * step is done or that it will surely end by the next beat. OnSchedule is an optional hook for
 * when the step is booked to a future event. ExtendedFinish lets the step that follows wait for
 * this step's ActionReference.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
	public abstract class EnemySequenceAction
	{
		public SequenceActionExtendedFinish ExtendedFinish { get; private set; }

		public EnemySequenceAction(SequenceActionExtendedFinish extendedFinish)
		{
			ExtendedFinish = extendedFinish;
		}

		public abstract void Init(TimedEvent timedEvent, SequenceControllerPreviousActionInfo previousActionInfo);
		public abstract void Interrupt();
		public abstract SequenceActionStateUpdateResult WindowCloseUpdateState(UpdateStateParams updateStateParams);
		public abstract void OnBeat(TimedEvent timedEvent);
		public virtual void OnSchedule(TimedEvent startEvent) { }

		public class UpdateStateParams
		{
			public TimedEvent TimedEvent { get; }
			public TimeWindowManager.WindowResult WindowResult { get; }

			/// <summary>
			/// When true, the controller ends and resets the whole sequence as soon as the current
			/// step reports it is ready, instead of loading the next one.
			/// </summary>
			public bool InterruptSequence { get; }

			public UpdateStateParams(TimedEvent timedEvent, TimeWindowManager.WindowResult windowResult,
				bool interruptSequence = false)
			{
				TimedEvent = timedEvent;
				WindowResult = windowResult;
				InterruptSequence = interruptSequence;
			}
		}
	}

    public class SequenceActionStateUpdateResult
    {
        public bool ReadyForNextAction { get; }
        public bool NextBeatCertainlyFinished { get; }

        public SequenceActionStateUpdateResult(bool readyForNextAction, bool nextBeatCertainlyFinished)
        {
            ReadyForNextAction = readyForNextAction;
            NextBeatCertainlyFinished = nextBeatCertainlyFinished;
        }
    }

    public class SequenceActionExtendedFinish
    {
	    private readonly ActionReference actionReference;

	    public SequenceActionExtendedFinish(ActionReference actionReference)
	    {
		    this.actionReference = actionReference;
	    }

	    public void ListenOnFinish(System.Action onFinish)
	    {
		    actionReference.Subscribe(onFinish);
	    }
    }
}
