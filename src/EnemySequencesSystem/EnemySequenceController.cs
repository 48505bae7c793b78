/*
 * Runs one enemy's list of action definitions in step with the rhythm queue. PrepareActions builds
 * a runtime action for each definition and books the first one to the next timed event.
 * WindowCloseAdvanceState then moves through the actions as windows close, and OnBeat gives beats
 * to the action booked for that event. In song-based mode, actions come from the song player for
 * the following beat and are cached per event. PrepareActions must run before the fixed-sequence
 * path, because Actions is read by position alongside sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utility;
using MibeNo;

namespace EnemySequencesSystem
{
	public class EnemySequenceController : MonoBehaviour
	{
		[SerializeField] private EnemyActionDefinition defaultActionDefinition;
		[SerializeField] private EnemyController enemyController;
		[SerializeField] private List<EnemyActionDefinition> sequence;
		[SerializeField] private CombatToolkit combatToolkit;
		[SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;

		private List<EnemySequenceAction> Actions { get; } = new List<EnemySequenceAction>();
		/// <summary>
		/// Maps a future timed event to the action booked to start on it. The definition map next
		/// to it is filled and cleared at the same points, so both always hold the same keys.
		/// </summary>
		private Dictionary<TimedEvent, EnemySequenceAction>  EventToActionStartMap { get; } =
			new Dictionary<TimedEvent, EnemySequenceAction>();
		private Dictionary<TimedEvent, EnemyActionDefinition>  EventToActionDefinitionStartMap { get; } =
			new Dictionary<TimedEvent, EnemyActionDefinition>();
		
		public IReadOnlyList<EnemyActionDefinition> Sequence => sequence;

		public EnemySequenceAction CurrentAction { get; private set; }
		private EnemyActionDefinition CurrentActionDefinition { get; set; }
		public bool SongBased { get; set; }

		public event Action OnSequenceInterrupted;

		private FadeableSegmentedSongPlayer SongPlayer => rhythmContextProvider.Result.GetValue().MusicController.SegmentedSongPlayer;
		private TimedEventsQueue TimedEventsQueue => rhythmContextProvider.Result.GetValue().TimedEventsQueue;

		/// <summary>
		/// Number of actions finished since the last reset. It is also the position of the next
		/// action in Actions and sequence.
		/// </summary>
		private int completedActions;
		/// <summary>
		/// Song-mode cache, so that OnBeat and a later GetNextAction for the same event get the
		/// same instance. LoadNextAction drops entries for beats earlier than the one being loaded.
		/// </summary>
		private Dictionary<TimedEvent, (EnemyActionDefinition, EnemySequenceAction)> songBasedActionsMapping = new Dictionary<TimedEvent, (EnemyActionDefinition, EnemySequenceAction)>();
		/// <summary>
		/// Stops an event from being handled twice. PrepareActions sets it to its own event, so
		/// that event's beat and window close are skipped.
		/// </summary>
		private TimedEvent lastConsumedEvent;

		public void SetSequence(IReadOnlyList<EnemyActionDefinition> newSequence)
		{
			sequence = new List<EnemyActionDefinition>(newSequence);
		}

		public void Interrupt()
		{
			CurrentAction?.Interrupt();
			CurrentAction = null;
		}

		/// <summary>
		/// Resets the position only. Actions and the booking maps are kept, so the prepared
		/// instances are reused from the start.
		/// </summary>
		public void ResetToBeginning(bool interruptCurrentAction = true)
		{
			if (interruptCurrentAction)
			{
				CurrentAction?.Interrupt();
			}
			completedActions = 0;
			CurrentAction = null;
			CurrentActionDefinition = null;
		}

		public void InterruptSequence(bool interruptCurrentAction = true)
		{
			ResetToBeginning(interruptCurrentAction);
			OnSequenceInterrupted?.Invoke();
		}

		public bool IsSequenceFinished()
		{
			// With three definitions, the sequence is finished only once completedActions reaches
			// 3 and nothing is current. With an empty sequence, it is finished whenever nothing is
			// current.
			return CurrentAction == null && completedActions >= sequence.Count;
		}

		public bool SequenceContainsRangedAttack()
		{
			return Sequence.Any(x => x is GrenadeThrowAttackSequenceActionDefinition 
			                         || x is RangedAreaAttackSequenceActionDefinition 
			                         || x is ShootAttackDoubleSequenceActionDefinition 
			                         || x is ShootAttackPenetratingSequenceActionDefinition 
			                         || x is ShootAttackSequenceActionDefinition);
		}
		
		public void WindowCloseAdvanceState(EnemySequenceAction.UpdateStateParams updateStateParams)
		{
			if (lastConsumedEvent == updateStateParams.TimedEvent)
				return;

			lastConsumedEvent = updateStateParams.TimedEvent;

            // The event is already marked consumed, so a dead or stunned enemy loses this window
            // for good. Any stun in progress blocks here, even a recovering one.
            if (enemyController.Entity.CurrentHealth <= 0 || enemyController.GetComponentInChildren<Stun>().IsInProgress())
			{
				return;
			}

			// A new action is started only when none is current and no interrupt was requested.
			if (CurrentAction == null && !updateStateParams.InterruptSequence)
			{
				LoadNextAction(updateStateParams.TimedEvent);
			}

			// The loop lets an action that is ready at once hand over to the next, which is then
			// updated in the same window close.
			while (CurrentAction != null)
			{
				var updateResult = CurrentAction.WindowCloseUpdateState(updateStateParams);
				if (updateResult.ReadyForNextAction)
				{
					completedActions++;
					if (updateStateParams.InterruptSequence)
					{
						InterruptSequence(false);
						return;
					}
					// If the lookup for this event gives back the same instance that just finished
					// (for example one booked or cached for this event), the controller goes idle
					// rather than running it again; the next window close loads afresh.
					if (GetNextAction(updateStateParams.TimedEvent) == CurrentAction)
					{
						CurrentAction = null;
						CurrentActionDefinition = null;
						break;
					}
					LoadNextAction(updateStateParams.TimedEvent);
				}
				else if (updateResult.NextBeatCertainlyFinished)
				{
					// The current action will surely end on the next beat, so the following action
					// is booked to the next timed event, letting OnBeat reach it first. Example:
					// action 0 running with completedActions 0 books Actions[1]. Dictionary.Add
					// throws if that event is already booked.
					var nextTimedEvent = TimedEventsQueue.TimedEvents.GetNextItem(updateStateParams.TimedEvent);
					var nextIndex = completedActions + 1;
					EnemySequenceAction nextStartAction = null;
					EnemyActionDefinition nextStartActionDefinition = null;
					if (nextIndex < Actions.Count)
					{
						nextStartAction = Actions[nextIndex];
						nextStartActionDefinition = sequence[nextIndex];
					}
					if (nextStartAction != null)
					{
						EventToActionStartMap.Add(nextTimedEvent, nextStartAction);
						EventToActionDefinitionStartMap.Add(nextTimedEvent, nextStartActionDefinition);
						nextStartAction.OnSchedule(nextTimedEvent);
					}
					break;
				}
				else
				{
					break;
				}
			}
		}

		public void PrepareActions(TimedEvent timedEvent)
		{
			ResetToBeginning();
			Actions.Clear();
			foreach (var actionDefinition in sequence)
			{
				// Null entries fall back to the default definition, so Actions keeps one entry per
				// sequence position.
				EnemySequenceAction enemySequenceAction = (actionDefinition != null ? actionDefinition : defaultActionDefinition).CreateAction(combatToolkit);
				Actions.Add(enemySequenceAction);
			}

			EventToActionStartMap.Clear();
			EventToActionDefinitionStartMap.Clear();
			lastConsumedEvent = timedEvent;
			{
				// The first action is booked to the event after the one given. After the reset,
				// GetNextAction returns Actions[0] (or the song lookup in song mode), or null for
				// an empty sequence.
				var firstActionTimedEvent = TimedEventsQueue.TimedEvents.GetNextItem(timedEvent);
				var firstAction = GetNextAction(firstActionTimedEvent, out var firstActionDefinition);
				if (firstAction != null)
				{
					EventToActionStartMap.Add(firstActionTimedEvent, firstAction);
					EventToActionDefinitionStartMap.Add(firstActionTimedEvent, firstActionDefinition);
					firstAction.OnSchedule(firstActionTimedEvent);
				}
			}
		}

		public bool SequenceContainsNonIdleActions()
		{
			// Song-based mode counts as non-idle whatever the list holds.
			return sequence.Any(x => x != null && x != defaultActionDefinition) || SongBased;
		}

		public void OnBeat(TimedEvent timedEvent)
		{
			if (timedEvent == lastConsumedEvent)
				return;

			// Beats are passed on unless the enemy is dead or in a stun that is not yet
			// recovering, so a recovering stun still lets beats through.
			if (NextBeatCanAttack())
			{
				if (SongBased)
				{
					// Creates and caches the action for this event if needed, so the same instance
					// can later be loaded by GetNextAction.
					var result = GetSongBasedSequenceAction(timedEvent, out _);
					result.OnBeat(timedEvent);
				}
				else
				{
					if (EventToActionStartMap.TryGetValue(timedEvent, out var curAction))
					{
						if (curAction != null)
						{
							curAction.OnBeat(timedEvent);
						}
					}
				}
			}
		}

		private bool NextBeatCanAttack()
		{
			var stun = enemyController.GetComponentInChildren<Stun>();
			bool enemyIsStunned = stun.IsInProgress() && !stun.Recovering;
			return enemyController.Entity.CurrentHealth > 0 && !enemyIsStunned;
		}

		private EnemySequenceAction GetSongBasedSequenceAction(TimedEvent targetTimedEvent, out EnemyActionDefinition actionDefinition)
		{
			if (songBasedActionsMapping.ContainsKey(targetTimedEvent))
			{
				actionDefinition = songBasedActionsMapping[targetTimedEvent].Item1;
				return songBasedActionsMapping[targetTimedEvent].Item2;
			}
			// Reads the action for the beat after the event's beat. For example, an event at beat
			// 8 looks up beat 9. A missing entry falls back to the default definition.
			actionDefinition = SongPlayer.GetActionForBeat(targetTimedEvent.Beat + 1);
			if (actionDefinition is null)
			{
                actionDefinition = defaultActionDefinition;
			}
			var newAction = actionDefinition.CreateAction(combatToolkit);
			newAction.OnSchedule(targetTimedEvent);
			songBasedActionsMapping[targetTimedEvent] = (actionDefinition, newAction);
			return newAction;
		}

		public bool CurrentActionIsIdle()
		{
			return CurrentActionDefinition == null || CurrentActionDefinition == defaultActionDefinition;
		}

		private void LoadNextAction(TimedEvent timedEvent)
		{
			var newAction = GetNextAction(timedEvent, out var actionDefinition);
			if (newAction == null)
			{
				CurrentAction = null;
				CurrentActionDefinition = null;
				return;
			}

			var previousAction = CurrentAction;
			CurrentAction = newAction;
			CurrentActionDefinition = actionDefinition;
			// The previous action is passed on so the new one can wait on its ExtendedFinish. It
			// is null for the first action after a reset.
			CurrentAction.Init(timedEvent, previousAction == null ? null : new SequenceControllerPreviousActionInfo(previousAction));

			// ToList copies the keys first, because removing from the dictionary while enumerating
			// its key collection would throw.
			foreach (var item in songBasedActionsMapping.Keys.Where(x => x.Beat < timedEvent.Beat).ToList())
			{
				songBasedActionsMapping.Remove(item);
			}
		}

		public EnemySequenceAction GetNextAction(TimedEvent timedEvent)
		{
			return GetNextAction(timedEvent, out _);
		}
		
		public EnemySequenceAction GetNextAction(TimedEvent timedEvent, out EnemyActionDefinition actionDefinition)
		{
			if (SongBased)
			{
				return GetSongBasedSequenceAction(timedEvent, out actionDefinition);
			}
			
			// On a fresh start the first action is returned whatever the event is.
			if (CurrentAction == null && completedActions == 0 && sequence.Count > 0)
			{
				actionDefinition = sequence[0];
				return Actions[0];
			}
			
			// Without a booking for this event, the action at completedActions is used. For
			// example, after one completion it returns Actions[1], and past the end it returns
			// null.
			if (!EventToActionDefinitionStartMap.ContainsKey(timedEvent))
			{
				if (completedActions < sequence.Count)
				{
					actionDefinition = sequence[completedActions];
					return Actions[completedActions];
				}
				actionDefinition = null;
				return null;
			}

			actionDefinition = EventToActionDefinitionStartMap[timedEvent];
			return EventToActionStartMap[timedEvent];
		}
	}

	/// <summary>
	/// Wraps the previous action. ExecuteOnFinished waits on that action's ExtendedFinish if it has
	/// one, and otherwise runs the callback at once.
	/// </summary>
	public class SequenceControllerPreviousActionInfo
	{
        public EnemySequenceAction SequenceAction { get; }

        public SequenceControllerPreviousActionInfo(EnemySequenceAction sequenceAction)
        {
            SequenceAction = sequenceAction;
        }

        public void ExecuteOnFinished(Action onFinished)
        {
            if (SequenceAction.ExtendedFinish != null)
            {
                SequenceAction.ExtendedFinish.ListenOnFinish(onFinished);
            }
            else
            {
	            onFinished?.Invoke();
            }
        }
    }
}
