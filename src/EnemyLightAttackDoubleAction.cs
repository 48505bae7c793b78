/*
 * Runs an enemy's two-hit light melee attack on the rhythm: a main hit on the beat, then a second
 * hit on the half beat. The melee, dash and double-attack logic components do the actual work.
 * Awake gives the double-attack logic this class's result classifier and replaces its half-beat
 * registration with a combat-manager time window. That window calls back into either a dash
 * half-beat hit or a targeted one. Every hit passes through PerformBeatAttackCommon for animation
 * and effects, then through the dash and melee logic. The main hit's timed event is stored so that
 * the prepare blocker registered in Start can match it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EnemySequencesSystem;
using MibeNo.Audio;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using UnityEngine;
using Utility;

public class EnemyLightAttackDoubleAction : MonoBehaviour, IInterruptableAction, IHasUser, IHasAttackType, IAttackBlockable, IOneBeatAction, IMeleeDestructionAttack,
	IAttackRange, IDashAttack
{
	[SerializeField] private GameObject user;
	[SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
	[SerializeField] private LightDoubleAttackLogic doubleAttackLogic;
	[SerializeField] private MeleeAttackLogic meleeAttackLogic;
	[SerializeField] private DashAttackLogic dashAttackLogic;
	[SerializeField] private ActionTimeState actionTimeState;
	[SerializeField] private CharacterActions characterActions;
	[SerializeField] private CharacterActionsContext characterActionsContext;
	[SerializeField] private CharacterAnimations characterAnimations;
	[SerializeField] private SpawnObject_AttackComponent mainBeatSpawnFxComponent;
	[SerializeField] private SpawnObject_AttackComponent halfBeatSpawnFxComponent;

	private TimedEvent attackPerformTimedEvent;

	public string Name => name;
	public GameObject User => user;
	public AttackType AttackType => meleeAttackLogic.AttackType;
	public float MinDistanceFromTarget => dashAttackLogic.MinDistanceFromTarget;
	public float PreferredDashDistanceWithTarget => dashAttackLogic.PreferredDashDistanceWithTarget;
	private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();

	private void Awake()
	{
		// Both perform slots are passed as null. PerformWithDash and the targeted Perform overload
		// each supply their own perform callback on every call instead.
		doubleAttackLogic.Init(null, ProcessAttackResult, null, ProcessAttackResult, AttackType);
		// The window carries two callbacks, both routed through
		// doubleAttackLogic.PerformHalfBeatAttack with the main hit's result captured from this
		// closure. The first, with no target, ends in PerformHalfBeatAttackWithDash, and the
		// second, with a target, ends in PerformHalfBeatAttack. Direction and time come from the
		// window's own call.
		doubleAttackLogic.OverrideRegisterHalfBeatAttack = (mainAttackResult, mainAttackTimedEvent, halfBeatTimedEvent, attackEndTimedEvent) =>
		{
			Singleton<GameplayManager>.GetInstance().CombatManager.RegisterHalfBeatLightAttack(
				new TimeWindowEnemyHalfBeatLightAttack(user.GetComponent<EnemyController>(), mainAttackTimedEvent,
					halfBeatTimedEvent, MinDistanceFromTarget, PreferredDashDistanceWithTarget, 
					(timedEvent, direction, playerPerformedInput, attackResponse,
						time) => doubleAttackLogic.PerformHalfBeatAttack(mainAttackTimedEvent, halfBeatTimedEvent,
						attackEndTimedEvent,
						attackResponse, mainAttackResult, (response, mainEvent, halfBeatEvent, mainResult)
							=> PerformHalfBeatAttackWithDash(response, direction, time, mainEvent, halfBeatEvent,
								mainResult)),
					(target, timedEvent, direction, playerPerformedInput, attackResponse, time) =>
						doubleAttackLogic.PerformHalfBeatAttack(
							mainAttackTimedEvent, halfBeatTimedEvent, attackEndTimedEvent, attackResponse, mainAttackResult,
							(response, mainEvent, halfBeatEvent, mainResult) => PerformHalfBeatAttack(target, response, direction, time,
								mainEvent, halfBeatEvent, mainResult)), GetObstaclesToDestroy));
		};
	}

	private void Start()
	{
		// Blocks attack preparation for the timed event equal to the main hit's event stored in
		// PerformBeatAttackCommon. The null check keeps the blocker from matching anything before
		// a main hit has run.
		characterActionsContext.RegisterAttackPrepareBlocker(new CharacterActionsContext.AttackPrepareBlocker(this, timedEvent => attackPerformTimedEvent != null && attackPerformTimedEvent == timedEvent));
	}

	/// <summary>
	/// With no response, or no target hit answered correctly, the result is InvalidOrNoResponse. An
	/// Unblockable attack that was answered correctly counts as PerfectBlock even when dodged.
	/// Otherwise a dodge gives AlternativeBlock and anything else gives PerfectBlock. For example,
	/// a correct dodge against a blockable attack yields AlternativeBlock, which turns the
	/// half-beat hit into a no-damage dash. LandedHit is true when at least one target was hit.
	/// </summary>
	private DoubleAttackResult ProcessAttackResult(AttackResponse attackResponse, AttackHit.Result attackResult)
	{
		if (attackResponse == null || attackResult.TargetHits.None(x => x.CorrectResponse))
			return new DoubleAttackResult(DoubleAttackResult.DoubleAttackResponseType.InvalidOrNoResponse, attackResult.TargetHits.Count > 0, attackResult.DealDamage);
		if (meleeAttackLogic.AttackType == AttackType.Unblockable)
			return new DoubleAttackResult(DoubleAttackResult.DoubleAttackResponseType.PerfectBlock, attackResult.TargetHits.Count > 0, attackResult.DealDamage);
		return new DoubleAttackResult(attackResponse.Dodge ? DoubleAttackResult.DoubleAttackResponseType.AlternativeBlock : DoubleAttackResult.DoubleAttackResponseType.PerfectBlock,
			attackResult.TargetHits.Count > 0, attackResult.DealDamage);
	}

	public AttackHit.Result Perform(Vector2 direction, TimedEvent timedEvent, bool playerPerformedInput, AttackResponse attackResponse)
	{
		return doubleAttackLogic.PerformAttack(timedEvent, playerPerformedInput, attackResponse, 
			new LightDoubleAttackLogic.AttackParams(direction, RhythmContext.TimeContext.TimeAtFrameStart));
	}

	public AttackHit.Result PerformWithDash(TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, 
		double time, bool halfBeat, bool useHitFX)
	{
		return doubleAttackLogic.PerformAttack(timedEvent, playerPerformedInput, attackResponse, new LightDoubleAttackLogic.AttackParams(direction,
				RhythmContext.TimeContext.TimeAtFrameStart),
			(a, b, attackParams) => PerformBeatAttackWithDash(b, attackParams.Direction, a, time, halfBeat, true, useHitFX));
	}

	public AttackHit.Result Perform(Entity target, TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, 
		double time, bool halfBeat)
	{
		return doubleAttackLogic.PerformAttack(timedEvent, playerPerformedInput, attackResponse, new LightDoubleAttackLogic.AttackParams(direction,
				RhythmContext.TimeContext.TimeAtFrameStart),
			(a, b, attackParams) => PerformBeatAttack(target, b, attackParams.Direction, a, time, halfBeat, true, true));
	}

	/// <summary>
	/// Shared half-beat setup for both hit variants. A missing response is replaced by one built
	/// with true arguments when the main hit ended in AlternativeBlock, and with false arguments
	/// otherwise.
	/// </summary>
	private (AttackResponse attackResponse, bool dealDamage, bool useHitFX) PerformHalfBeatAttackCommon(AttackResponse attackResponse, TimedEvent mainAttackTimedEvent, TimedEvent timedEvent,
		DoubleAttackResult mainAttackResult)
	{
		var dash = mainAttackResult.ResponseType == DoubleAttackResult.DoubleAttackResponseType.AlternativeBlock;
		if (attackResponse == null) // Player missed half beat
		{
			attackResponse = dash ? new AttackResponse(null, _ => true, true, null) : 
				new AttackResponse(null, _ => false, false, null);
		}
		// Damage needs all three conditions: the main hit landed, it was answered correctly, and
		// it was not dodged. For example, a landed, correctly parried main hit (PerfectBlock)
		// gives true, while a dodged one (AlternativeBlock) gives false. Hit effects follow the
		// same flag.
		var dealDamage = mainAttackResult.LandedHit && mainAttackResult.CorrectResponse && !dash;
		var useHitFX = dealDamage;
		
		return (attackResponse, dealDamage, useHitFX);
	}

	private AttackHit.Result PerformHalfBeatAttackWithDash(AttackResponse attackResponse, Vector2 direction, double time, TimedEvent mainAttackTimedEvent, 
		TimedEvent timedEvent, DoubleAttackResult mainAttackResult)
	{
		var (resolvedResponse, dealDamage, useHitFX) = PerformHalfBeatAttackCommon(attackResponse, mainAttackTimedEvent, timedEvent, mainAttackResult);
		return PerformBeatAttackWithDash(timedEvent, direction, resolvedResponse, time, true, dealDamage, useHitFX);
	}
	
	/// <summary>
	/// Half-beat hit against one known target, or against none when target is null. The damage and
	/// effect flags come from PerformHalfBeatAttackCommon.
	/// </summary>
	public AttackHit.Result PerformHalfBeatAttack(Entity target, AttackResponse attackResponse, Vector2 direction, double time, 
		TimedEvent mainAttackTimedEvent, TimedEvent timedEvent, DoubleAttackResult mainAttackResult)
	{
		var targets = target != null ? new[] {target} : Array.Empty<Entity>();
		var (resolvedResponse, dealDamage, useHitFX) = PerformHalfBeatAttackCommon(attackResponse, mainAttackTimedEvent, timedEvent, mainAttackResult);
		return PerformBeatAttack(target, timedEvent, direction, resolvedResponse, time, true, dealDamage, useHitFX);
	}
	
	private void PerformBeatAttackCommon(IReadOnlyList<Entity> targets, TimedEvent timedEvent, Vector2 direction, AttackResponse attackResponse, 
		double time, bool halfBeat, bool dealDamage)
	{
		// Only the main hit records its event, so the Start blocker matches the main beat and
		// never the half beat.
		if (!halfBeat)
			attackPerformTimedEvent = timedEvent;

		// The light-attack animation uses index 2 for the main hit and 3 for the half-beat hit,
		// and is passed the beat length in seconds.
		int attackIndex = halfBeat ? 3 : 2;
		characterAnimations.LightAttack.Play(attackIndex, RhythmContext.BeatSystem.SecondsPerBeat);
		if (halfBeat)
			halfBeatSpawnFxComponent.OnPerform(targets);
		else
			mainBeatSpawnFxComponent.OnPerform(targets);
	}

	public AttackHit.Result PerformBeatAttackWithDash(TimedEvent timedEvent, Vector2 direction, AttackResponse attackResponse, 
		double time, bool halfBeat, bool dealDamage, bool useHitFX)
	{
		// Targets come from the dash logic's range check in the given direction, so the dash and
		// the melee hit act on the same list.
		var targets = dashAttackLogic.GetTargetsInRange(direction, null);
		PerformBeatAttackCommon(targets, timedEvent, direction, attackResponse, time, halfBeat, dealDamage);
		dashAttackLogic.Perform(targets, direction);
		return meleeAttackLogic.Perform(targets, timedEvent, attackResponse, time, dealDamage, halfBeat, useHitFX);
	}

	public AttackHit.Result PerformBeatAttack(Entity target, TimedEvent timedEvent, Vector2 direction, AttackResponse attackResponse, 
		double time, bool halfBeat, bool dealDamage, bool useHitFX)
	{
		// A one-element array when a target is given, otherwise an empty one. Dash and melee still
		// run with that list.
		var targets = target != null ? new[] {target} : Array.Empty<Entity>();
		PerformBeatAttackCommon(targets, timedEvent, direction, attackResponse, time, halfBeat, dealDamage);
		dashAttackLogic.Perform(targets, direction);
		return meleeAttackLogic.Perform(targets, timedEvent, attackResponse, time, dealDamage, halfBeat, useHitFX);
	}

	/// <summary>
	/// The progress timer runs from the start of the current frame until the target time of the
	/// event two steps after this one in the queue. For example, with the frame starting at 10.0
	/// and that event at 11.0, the timer lasts 1.0 s.
	/// </summary>
	public void Prepare(TimedEvent timedEvent)
	{
		// Hands the context the right-side double-attack prepare animation's Play as the callback
		// to start the visual wind-up.
		characterActionsContext.AttackPrepare(this, timedEvent, characterAnimations.LightDoubleAttackPrepareRight.Play);
		var nextEvent = RhythmContext.TimedEventsQueue.TimedEvents.GetNextItem(timedEvent);
		var lastPrepareEvent = RhythmContext.TimedEventsQueue.TimedEvents.GetNextItem(nextEvent);
		float duration = (float)(lastPrepareEvent.TimeRange.TargetTime - RhythmContext.TimeContext.TimeAtFrameStart);
		actionTimeState.StartProgress(duration);
		
		meleeAttackLogic.Prepare(timedEvent);
		doubleAttackLogic.Prepare(timedEvent);
	}

	public void VisualPrepare(TimedEvent timedEvent)
	{
		meleeAttackLogic.VisualPrepare(timedEvent);
		doubleAttackLogic.VisualPrepare(timedEvent);
	}

	/// <summary>
	/// A plain interrupt only cancels the progress timer. InterruptAtEvent below also interrupts
	/// the double attack at that event and staggers the enemy.
	/// </summary>
	public void Interrupt(object interruptionSource)
	{
		actionTimeState.Cancel();
	}
	
	public void InterruptAtEvent(TimedEvent timedEvent)
	{
		actionTimeState.Cancel();
		doubleAttackLogic.InterruptAtEvent(timedEvent);
		user.GetComponent<EnemyController>().StaggerAction.Perform();
	}

	public bool IsInProgress()
	{
		return actionTimeState.InProgress;
	}

	public bool IsResponseCorrect(AttackResponse attackResponse)
	{
		return meleeAttackLogic.IsResponseCorrect(attackResponse);
	}

	public IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction)
	{
		return dashAttackLogic.GetObstaclesToDestroy(direction);
	}

	/// <summary>
	/// The range test uses the user's current facing, flattened to 2D, rather than a supplied
	/// direction.
	/// </summary>
	public bool IsTargetInRange(Entity entity)
	{
		return dashAttackLogic
			.GetTargetsInRange(transform.forward.TopDown3DTo2D())
			.Contains(entity);
	}
	
	public Vector3 GetAttackDestination(Vector2 direction, Func<RaycastHit, bool> isHitValid = null)
	{
		return dashAttackLogic.GetAttackDestination(direction, isHitValid);
	}
}
