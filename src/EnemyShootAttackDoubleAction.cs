/*
 * Runs an enemy's two-shot ranged attack: a main shot on the beat, then a half-beat shot,
 * sequenced by the double-attack logic. Prepare clones two sightline indicators and stores them
 * under the next timed event. The main shot hides the first clone, and the half-beat shot hides
 * the second, destroys both and drops the entry. All remaining clones are destroyed when the enemy
 * is stunned or dies, or its sequence is interrupted. While the attack is in progress, Update
 * keeps the enemy turned toward the player.
 */
using System;
using System.Collections.Generic;
using EnemySequencesSystem;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using UnityEngine;
using Utility;

public class EnemyShootAttackDoubleAction : MonoBehaviour, IInterruptableAction, IHasUser, IHasAttackType, IAttackBlockable, IOneBeatAction,
	IInterruptableAttack
{
	[SerializeField] private GameObject user;
	[SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
	[SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
	[SerializeField] private ShootDoubleAttackLogic doubleAttackLogic;
	[SerializeField] private ActionTimeState actionTimeState;
	[SerializeField] private CharacterActions characterActions;
	[SerializeField] private CharacterActionsContext characterActionsContext;
	[SerializeField] private EnemyShootAttackLogic shootAttackLogic;
	[SerializeField] private RangeAttackIndicator mainBeatAttackSightlines;
	[SerializeField] private RangeAttackIndicator halfBeatAttackSightlines;
	[SerializeField] private CharacterAnimations characterAnimations;
	[SerializeField] private CharacterMovement characterMovement;
	[SerializeField] private EnemyController enemyController;
	[SerializeField] private AttackIndicatorComponent attackIndicatorComponent;

	/// <summary>
	/// Keyed by the main shot's event, which is the event after the prepare event. Item1 is the
	/// main-beat sightline clone and Item2 the half-beat one.
	/// </summary>
	private Dictionary<TimedEvent, Tuple<RangeAttackIndicator, RangeAttackIndicator>> timedEventToSightlinesMap
		= new Dictionary<TimedEvent, Tuple<RangeAttackIndicator, RangeAttackIndicator>>();
	
	public string Name => name;
	public GameObject User => user;
	public AttackType AttackType => shootAttackLogic.AttackType;
	private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();
	private CombatManager CombatManager => combatManagerProvider.Result.GetValue();

	private void Awake()
	{
		// The half-beat callback ignores any direction from the caller: it shoots along the
		// current facing, flattened to 2D, at the frame-start time.
		doubleAttackLogic.Init(
			(attackResponse, timedEvent, attackParams) => PerformMainBeatAttack(timedEvent,
				attackParams.Direction, attackResponse, attackParams.Time),
			ProcessAttackResult,
			(attackResponse, mainAttackTimedEvent, timedEvent, 
				mainAttackResult) => PerformHalfBeatAttack(mainAttackTimedEvent, timedEvent, transform.forward.TopDown3DTo2D(), attackResponse,
				RhythmContext.TimeContext.TimeAtFrameStart, mainAttackResult),
			ProcessAttackResult,
			AttackType);

		// The serialized indicators act only as hidden templates; Prepare shows clones of them.
		mainBeatAttackSightlines.gameObject.SetActive(false);
		halfBeatAttackSightlines.gameObject.SetActive(false);
	}

	private void Start()
	{
		// Each subscription is removed in OnDestroy, so the handlers stay paired with this
		// component's lifetime.
		enemyController.Stun.OnStunned += ClearIndicators;
		enemyController.Entity.OnDied += ClearIndicators;
		enemyController.SequenceController.OnSequenceInterrupted += ClearIndicators;
	}

	private void OnDestroy()
	{
		enemyController.Stun.OnStunned -= ClearIndicators;
		enemyController.Entity.OnDied -= ClearIndicators;
		enemyController.SequenceController.OnSequenceInterrupted -= ClearIndicators;
	}

	private void Update()
	{
		// Turns toward the player's position, flattened to 2D and normalized, only while the
		// progress timer runs.
		if (actionTimeState.InProgress)
			characterMovement.RotateTowards((CombatManager.Player.transform.position - user.transform.position).TopDown3DTo2D().normalized);
	}

	private EnemyShootAttack.AttackResult PerformMainBeatAttack(TimedEvent timedEvent, Vector2 direction, AttackResponse attackResponse, 
		double time)
	{
		characterAnimations.ShootDoubleAttack_Attack1.Play();
		// Requires Prepare to have added an entry for this event; the dictionary indexer throws if
		// none exists.
		timedEventToSightlinesMap[timedEvent].Item1.Hide();
		return shootAttackLogic.Perform(timedEvent, direction, attackResponse, time, true, false, true);
	}

	private EnemyShootAttack.AttackResult PerformHalfBeatAttack(TimedEvent mainAttackTimedEvent, TimedEvent timedEvent, Vector2 direction, 
		AttackResponse attackResponse, double time, DoubleAttackResult mainAttackResult)
	{
		// Same missing-response substitution and damage rule as the light double attack. This
		// version also tears down the main event's sightline clones before shooting.
		var dash = mainAttackResult.ResponseType == DoubleAttackResult.DoubleAttackResponseType.AlternativeBlock;
		if (attackResponse == null) // Player missed half beat
		{
			attackResponse = dash ? new AttackResponse(null, _ => true, true, null) : 
				new AttackResponse(null, _ => false, false, null);
		}
	
		characterAnimations.ShootDoubleAttack_Attack2.Play();
		timedEventToSightlinesMap[mainAttackTimedEvent].Item2.Hide();
		Destroy(timedEventToSightlinesMap[mainAttackTimedEvent].Item1.gameObject);
		Destroy(timedEventToSightlinesMap[mainAttackTimedEvent].Item2.gameObject);
		timedEventToSightlinesMap.Remove(mainAttackTimedEvent);

		// Deals damage only if the main shot landed, was answered correctly and was not dodged.
		// The same flag is passed again for the hit effects.
		var dealDamage = mainAttackResult.LandedHit && mainAttackResult.CorrectResponse && !dash;
		return shootAttackLogic.Perform(timedEvent, direction, attackResponse, time, dealDamage, true, dealDamage);
	}

	/// <summary>
	/// Same classification as the light attack: no correct response gives InvalidOrNoResponse,
	/// Unblockable gives PerfectBlock, and otherwise a dodge gives AlternativeBlock.
	/// </summary>
	private DoubleAttackResult ProcessAttackResult(AttackResponse attackResponse, EnemyShootAttack.AttackResult attackResult)
	{
		if (attackResponse == null || attackResult.TargetHits.None(x => x.CorrectResponse))
			return new DoubleAttackResult(DoubleAttackResult.DoubleAttackResponseType.InvalidOrNoResponse, attackResult.TargetHits.Count > 0, attackResult.DealDamage);
		if (shootAttackLogic.AttackType == AttackType.Unblockable)
			return new DoubleAttackResult(DoubleAttackResult.DoubleAttackResponseType.PerfectBlock, attackResult.TargetHits.Count > 0, attackResult.DealDamage);
		return new DoubleAttackResult(attackResponse.Dodge ? DoubleAttackResult.DoubleAttackResponseType.AlternativeBlock : DoubleAttackResult.DoubleAttackResponseType.PerfectBlock,
			attackResult.TargetHits.Count > 0, attackResult.DealDamage);
	}

	public EnemyShootAttack.AttackResult Perform(Vector2 direction, TimedEvent timedEvent, bool playerPerformedInput, AttackResponse attackResponse)
	{
		return doubleAttackLogic.PerformAttack(timedEvent, playerPerformedInput, attackResponse, 
			new ShootDoubleAttackLogic.AttackParams(direction, RhythmContext.TimeContext.TimeAtFrameStart));
	}

	public void Prepare(TimedEvent timedEvent)
	{
		var nextEvent = RhythmContext.TimedEventsQueue.TimedEvents.GetNextItem(timedEvent);
		characterActions.InterruptAllActions(this);
		// The prepare animation runs until 0.1 s past the next event's target time. For example,
		// with the next event at 12.0 and the frame starting at 11.5, it lasts 0.6 s.
		characterAnimations.ShootDoubleAttack_Prepare.PlayWithDuration((float)(nextEvent.TimeRange.TargetTime + 0.1f - 
		                                                                     RhythmContext.TimeContext.TimeAtFrameStart));
		// The timer lasts until the beat two after the beat closest to now.
		float startDuration = RhythmContext.BeatSystem.GetTimeToBeat(RhythmContext.BeatSystem.GetClosestBeat() + 2);
		actionTimeState.StartProgress(startDuration);
		shootAttackLogic.Prepare(timedEvent);
		doubleAttackLogic.Prepare(timedEvent);
		
		// Clones sit under the template's parent. The main sightline is timed to the next event,
		// and the half-beat one half a beat later; at 0.5 s per beat, that is 0.25 s later.
		var secondAttackSightlines = Instantiate(mainBeatAttackSightlines, mainBeatAttackSightlines.transform.parent);
		secondAttackSightlines.gameObject.SetActive(true);
		secondAttackSightlines.Show((float)nextEvent.TimeRange.TargetTime);
		var thirdAttackSightlines = Instantiate(halfBeatAttackSightlines, halfBeatAttackSightlines.transform.parent);
		thirdAttackSightlines.gameObject.SetActive(true);
		thirdAttackSightlines.Show((float)nextEvent.TimeRange.TargetTime + RhythmContext.BeatSystem.SecondsPerBeat / 2f);
		// Dictionary.Add throws if an entry for the same event already exists, so each main event
		// can be prepared only once until its entry is removed.
		timedEventToSightlinesMap.Add(nextEvent, new Tuple<RangeAttackIndicator, RangeAttackIndicator>(
			secondAttackSightlines, thirdAttackSightlines));
	}

	public void VisualPrepare(TimedEvent timedEvent)
	{
		doubleAttackLogic.VisualPrepare(timedEvent);
	}

	public void Interrupt(object interruptionSource)
	{
		actionTimeState.Cancel();
	}
	
	/// <summary>
	/// Also interrupts the attack indicators at this event and staggers the enemy, while a plain
	/// Interrupt only cancels the timer.
	/// </summary>
	public void InterruptAtEvent(TimedEvent timedEvent)
	{
		actionTimeState.Cancel();
		attackIndicatorComponent.InterruptAtEvent(timedEvent);
		doubleAttackLogic.InterruptAtEvent(timedEvent);
		enemyController.StaggerAction.Perform();
	}

	public bool IsInProgress()
	{
		return actionTimeState.InProgress;
	}

	public bool IsResponseCorrect(AttackResponse attackResponse)
	{
		return shootAttackLogic.IsResponseCorrect(attackResponse);
	}

	/// <summary>
	/// Destroys every clone still held and empties the map, so later shots find no sightlines.
	/// </summary>
	private void ClearIndicators()
	{
		foreach (var (_, sightlines) in timedEventToSightlinesMap)
		{
			Destroy(sightlines.Item1.gameObject);
			Destroy(sightlines.Item2.gameObject);
		}
		
		timedEventToSightlinesMap.Clear();
	}

	/// <summary>
	/// Passes the same flag to both the shot logic and the double-attack logic, keeping their parry
	/// behaviour in step.
	/// </summary>
	public void SetLoseBalanceOnParried(bool loseBalance)
	{
		shootAttackLogic.SetLoseBalanceOnParried(loseBalance);
		doubleAttackLogic.SetLoseBalanceOnParried(loseBalance);
	}
}
