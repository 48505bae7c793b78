/*
 * Runs an enemy's two-hit thrust, where each hit dashes along its direction and then strikes
 * through the melee logic. LightDoubleAttackLogic drives both hits and is set up in Awake with
 * delegates for the first hit, the delayed second hit and the reading of each result; Perform only
 * passes it the event, input and direction. Prepare and VisualPrepare forward timed events to both
 * the melee and double-attack logic. actionTimeState tracks whether the attack is in progress,
 * which is what interruption checks read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using Utility;
using UnityEngine;

public class EnemyThrustAttackDoubleAction : MonoBehaviour, EnemySequencesSystem.IAttackBlockable, IInterruptableAction, IHasUser, EnemySequencesSystem.IHasAttackType, IInterruptableAttack, IMeleeDestructionAttack, EnemySequencesSystem.IAttackRange, IDashAttack, IOneBeatAction
{
    [SerializeField] private GameObject user;

    [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField] private ValueProvider<CombatManager> combatManagerContextProvider;


    [SerializeField] private LightDoubleAttackLogic doubleAttackLogic;

    [SerializeField] private MeleeAttackLogic meleeAttackLogic;
    [SerializeField] private DashAttackLogic dashAttackLogic;

    [SerializeField] private ActionTimeState actionTimeState;

    [SerializeField] private CharacterActions characterActions;
    [SerializeField] private CharacterActionsContext characterActionsContext;

    [SerializeField] private CharacterAnimations characterAnimations;

    [SerializeField] private CharacterDirection characterDirection;

    [SerializeField] private ParticleSystem thrustParticles1;
    [SerializeField] private ParticleSystem thrustParticles2;
    

    public string Name => name;
    public GameObject User => user;
    public AttackType AttackType => meleeAttackLogic.AttackType;

    private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();
    private CombatManager CombatManager => combatManagerContextProvider.Result.GetValue();

    void Awake()
    {
        // Double attack logic setup (what to do during both attacks and how the result is determined.
        doubleAttackLogic.Init((attackResponse, timedEvent, attackParams) =>
        {
            // Perform regular attack
            var result = PerformBeatAttack(timedEvent, attackParams.Direction, attackResponse, attackParams.Time, false);
            // The first hit uses the direction and time carried in attackParams.
            return result;
        },
        ProcessAttackResult,
        (attackResponse, mainAttackTimedEvent, timedEvent, mainAttackResult) =>
        {
            // Perform secondary delayed attack
            var result = PerformBeatAttack(timedEvent, transform.forward.TopDown3DTo2D(), attackResponse,
                RhythmContext.TimeContext.TimeAtFrameStart, true);

            // The second hit ignores the first hit's direction and aims along the enemy's current
            // forward at the frame-start time, so it follows wherever the first dash left the
            // enemy facing.
            return result;
        },
        ProcessAttackResult, AttackType);
    }

    /// <summary>
    /// Turns a hit result into the response kind the double-attack logic uses. The second argument
    /// records whether any target was hit, and the damage flag is copied through.
    /// </summary>
    private DoubleAttackResult ProcessAttackResult(AttackResponse attackResponse, AttackHit.Result attackResult)
    {
        // If there was no response or response was incorrect
        if (attackResponse == null || attackResult.TargetHits.None(x => x.CorrectResponse))
        {
            // An empty hit list also lands here, because None is true when there is nothing to
            // check.
            var invalidResult = new DoubleAttackResult
                (DoubleAttackResult.DoubleAttackResponseType.InvalidOrNoResponse,
                attackResult.TargetHits.Count > 0,
                attackResult.DealDamage);

            return invalidResult;
        }


        // If the original attack was unblockable 
        if (meleeAttackLogic.AttackType == AttackType.Unblockable)
        {
            // For an unblockable attack, any correct response is reported as PerfectBlock.
            var result = new DoubleAttackResult(DoubleAttackResult.DoubleAttackResponseType.PerfectBlock,
                attackResult.TargetHits.Count > 0,
                attackResult.DealDamage);

            return result;
        }
        // If the original attack was blockable 
        else
        {
            // Blockable attacks map a dodge to enum value 1 and anything else to value 0.
            var result = new DoubleAttackResult((DoubleAttackResult.DoubleAttackResponseType)(attackResponse.Dodge ? 1 : 0),
                attackResult.TargetHits.Count > 0,
                attackResult.DealDamage);

            return result;
        }
    }

    public AttackHit.Result Perform(Vector2 direction, TimedEvent timedEvent,
        bool playerPerformedInput, AttackResponse attackResponse)
    {
        return doubleAttackLogic.PerformAttack(timedEvent, playerPerformedInput,
            attackResponse, new LightDoubleAttackLogic.AttackParams(direction, RhythmContext.TimeContext.TimeAtFrameStart));
    }

    private AttackHit.Result PerformBeatAttack(TimedEvent timedEvent, Vector2 direction,
        AttackResponse attackResponse, double time,
        bool halfBeat)
    {
        // Perform animation
        if (halfBeat)
        {
            // halfBeat selects the second thrust animation and particles; the first hit uses the
            // first set.
            characterAnimations.ThrustDoubleAttack_Thrust2.Play();
            thrustParticles2.GetComponent<CustomUpdateParticles>().Play();
        }
        else
        {
            characterAnimations.ThrustDoubleAttack_Thrust1.Play();
            thrustParticles1.GetComponent<CustomUpdateParticles>().Play();
        }

        // Determine targets
        var targets = dashAttackLogic.GetTargetsInRange(direction, null, null);

        // Make enemy face player
        characterDirection.FaceDirection(direction.TopDown2DTo3D());

        // Perform dash drive (dash + destroy obstacles in path)
        dashAttackLogic.Perform(targets, direction, null, null);

        // Perform attack
        var attackResult = meleeAttackLogic.Perform(targets, timedEvent, attackResponse, time);

        // Targets are collected before the dash, so the dash and the melee strike work on the same
        // set even after the enemy has moved.
        return attackResult;
    }

    public void Prepare(TimedEvent timedEvent)
    {
        // Perform action
        if(characterActionsContext.NoHighPriorityActionsInProgress())
        {
            // Other actions are interrupted and the animation played only when nothing of high
            // priority is running. The timing state and attack logic below are prepared either
            // way.
            characterActions.InterruptAllActions(this);
            
            // Animations
            characterAnimations.ThrustDoubleAttack_Prepare.Play();
        }

        // Get time to next beat
        var currentBeat = RhythmContext.BeatSystem.GetClosestBeat();
        // The attack stays in progress until two beats after the closest beat.
        var timeToNextBeat = RhythmContext.BeatSystem.GetTimeToBeat(currentBeat + 2);

        // Set states
        actionTimeState.StartProgress(timeToNextBeat);

        // Attack logic
        meleeAttackLogic.Prepare(timedEvent);
        doubleAttackLogic.Prepare(timedEvent);
    }
    

    public void VisualPrepare(TimedEvent timedEvent)
    {
        meleeAttackLogic.VisualPrepare(timedEvent);
        doubleAttackLogic.VisualPrepare(timedEvent);
    }

    public void Interrupt(object interruptionSource)
    {
        actionTimeState.Cancel();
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

    public bool IsTargetInRange(Entity entity)
    {
        // Range is checked along the enemy's current forward, not along a given direction.
        return dashAttackLogic.GetTargetsInRange(transform.forward.TopDown3DTo2D(), null, null).Contains(entity);
    }

    public Vector3 GetAttackDestination(Vector2 direction, Func<RaycastHit, bool> isHitValid = null)
    {
        return dashAttackLogic.GetAttackDestination(direction, isHitValid);
    }

    public void InterruptAtEvent(TimedEvent timedEvent)
    {
        // Same as Interrupt: only the timing state is cancelled.
        actionTimeState.Cancel();
    }
}
