/*
 * Runs a two-part enemy attack, one hit on a beat and a follow-up on the half beat after it, with
 * the actual attack logic supplied as delegates through Init. Prepare or VisualPrepare creates a
 * warning indicator with two progress rings. PerformAttack runs the main-beat delegate and
 * interprets its result. It then registers a half-beat callback with the combat manager, or hands
 * it to OverrideRegisterHalfBeatAttack, and that callback later runs PerformHalfBeatAttack. The
 * attackWarnings map is the shared state that results update and interruptions tear down. Init
 * must run before PerformAttack, because the delegates stay null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UI.Sabotage.Gameplay;
using UnityEngine;
using Utility;

public class DoubleAttackLogic<TAttackParams, TAttackResult> : MonoBehaviour
{
    [SerializeField]
    private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField]
    private ValueProvider<CombatManager> combatManagerProvider;
    [SerializeField]
    private AttackIndicatorComponent attackIndicatorComponent;
    [SerializeField]
    private EnemyController enemyController;
    [SerializeField]
    private GameObject user;

    [SerializeField]
    private bool loseBalanceOnParried = true;

    private AttackType attackType;
    /// <summary>
    /// Set by Init. The perform delegates produce a raw attack result, and each process delegate
    /// turns that result into a DoubleAttackResult.
    /// </summary>
    private Func<AttackResponse, TimedEvent, TAttackParams, TAttackResult> performMainBeatAttack;
    private Func<AttackResponse, TAttackResult, DoubleAttackResult> processMainBeatAttackResult;
    private Func<AttackResponse, TimedEvent, TimedEvent, DoubleAttackResult, TAttackResult> performHalfBeatAttack;
    private Func<AttackResponse, TAttackResult, DoubleAttackResult> processHalfBeatAttackResult;
    /// <summary>
    /// One warning per attack, keyed by the event that ends the attack, which is the queue item
    /// after the prepared event. PerformAttack looks warnings up under the event it receives, so
    /// that event must already have an entry or the indexer throws KeyNotFoundException.
    /// </summary>
    private Dictionary<TimedEvent, AttackWarningData> attackWarnings = new Dictionary<TimedEvent, AttackWarningData>();

    /// <summary>
    /// When set, PerformAttack passes the main result and the main, half-beat and next events here
    /// instead of registering with CombatManager. The setter then decides when, or whether, the
    /// half-beat step runs.
    /// </summary>
    public Action<DoubleAttackResult, TimedEvent, TimedEvent, TimedEvent> OverrideRegisterHalfBeatAttack { get; set; }

    /// <summary>
    /// Resolved through the provider on every access rather than cached.
    /// </summary>
    private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();
    private GameObject User => user;
    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();

    /// <summary>
    /// Clears every warning and half-beat registration before removing the handlers that Start
    /// added.
    /// </summary>
    private void OnDestroy()
    {
        Interrupt();
        enemyController.Stun.OnStunned -= Interrupt;
        enemyController.Entity.OnDied -= Interrupt;
        enemyController.SequenceController.OnSequenceInterrupted -= Interrupt;
    }

    private void Start()
    {
        enemyController.Stun.OnStunned += Interrupt;
        enemyController.Entity.OnDied += Interrupt;
        enemyController.SequenceController.OnSequenceInterrupted += Interrupt;
    }

    /// <summary>
    /// Must be called before PerformAttack or PerformHalfBeatAttack, which invoke these delegates
    /// without null checks.
    /// </summary>
    public void Init(
        Func<AttackResponse, TimedEvent, TAttackParams, TAttackResult> performMainBeatAttack,
        Func<AttackResponse, TAttackResult, DoubleAttackResult> processMainBeatAttackResult,
        Func<AttackResponse, TimedEvent, TimedEvent, DoubleAttackResult, TAttackResult> performHalfBeatAttack,
        Func<AttackResponse, TAttackResult, DoubleAttackResult> processHalfBeatAttackResult,
        AttackType attackType)
    {
        this.performMainBeatAttack = performMainBeatAttack;
        this.processMainBeatAttackResult = processMainBeatAttackResult;
        this.performHalfBeatAttack = performHalfBeatAttack;
        this.processHalfBeatAttackResult = processHalfBeatAttackResult;
        this.attackType = attackType;
    }

    /// <summary>
    /// Prepare and VisualPrepare behave the same. Because ShowWarningForEvent skips a key that
    /// already exists, calling both for one event creates only one indicator.
    /// </summary>
    public void Prepare(TimedEvent timedEvent)
    {
        ShowWarningForEvent(timedEvent);
    }

    public void VisualPrepare(TimedEvent timedEvent)
    {
        ShowWarningForEvent(timedEvent);
    }

    public TAttackResult PerformAttack(TimedEvent timedEvent, bool playerPerformedInput, AttackResponse attackResponse, TAttackParams attackParams)
    {
        return PerformAttack(timedEvent, playerPerformedInput, attackResponse, attackParams, performMainBeatAttack);
    }

    /// <summary>
    /// Lets the caller swap the main-beat delegate for a single call. The half-beat step and both
    /// process delegates still come from Init.
    /// </summary>
    public TAttackResult PerformAttack(TimedEvent timedEvent, bool playerPerformedInput, AttackResponse attackResponse, TAttackParams attackParams, Func<AttackResponse, TimedEvent, TAttackParams, TAttackResult> performMainBeatAttack)
    {
        // Pairs the main event with the half-beat event that has the same Beat number. First
        // throws InvalidOperationException if no half-beat event matches.
        TimedEvent halfBeatEvent = RhythmContext.HalfBeatTimedEventsQueue.TimedEvents.First(x => x.Beat == timedEvent.Beat);
        TimedEvent nextEvent = RhythmContext.TimedEventsQueue.TimedEvents.GetNextItem(timedEvent);

        // Processing runs before registration so that the half-beat callback captures the
        // main-beat outcome.
        TAttackResult mainBeatAttackResult = performMainBeatAttack(attackResponse, timedEvent, attackParams);
        DoubleAttackResult doubleAttackResult = processMainBeatAttackResult(attackResponse, mainBeatAttackResult);

        if (OverrideRegisterHalfBeatAttack != null)
        {
            OverrideRegisterHalfBeatAttack(doubleAttackResult, timedEvent, halfBeatEvent, nextEvent);
        }
        else
        {
            // The lambda captures the events and doubleAttackResult. When CombatManager later
            // supplies the player's response, the half beat is judged together with the main-beat
            // result.
            CombatManager.RegisterHalfBeatAttack(User,
                playerResponse => PerformHalfBeatAttack(timedEvent, halfBeatEvent, nextEvent, playerResponse, doubleAttackResult, performHalfBeatAttack),
                timedEvent);
        }

        // The indicator reflects whether the response was correct, while the main ring below
        // reflects only whether any input happened. A wrong press therefore shows the ring's
        // response together with a missed indicator.
        if (doubleAttackResult.CorrectResponse)
        {
            attackWarnings[timedEvent].Indicator.ShowResponse(RhythmContext.TimeContext.TimeAtFrameStart);
        }
        else
        {
            attackWarnings[timedEvent].Indicator.ShowMissed();
        }
        if (playerPerformedInput)
        {
            attackWarnings[timedEvent].ProgressRingMainBeat.ShowResponse(RhythmContext.TimeContext.TimeAtFrameStart);
        }
        else
        {
            attackWarnings[timedEvent].ProgressRingMainBeat.Hide();
        }
        return mainBeatAttackResult;
    }

    /// <summary>
    /// The combined success flag needs both parts to be correct; for example, a blocked main hit
    /// followed by a missed half beat reports false. LandedHit and DealtDamage come only from the
    /// half-beat result.
    /// </summary>
    public CombatManager.HalfBeatAttackResult PerformHalfBeatAttack(
        TimedEvent mainAttackTimedEvent,
        TimedEvent halfBeatAttackTimedEvent,
        TimedEvent attackEndTimedEvent,
        AttackResponse playerResponse,
        DoubleAttackResult mainAttackResult,
        Func<AttackResponse, TimedEvent, TimedEvent, DoubleAttackResult, TAttackResult> performHalfBeatAttack
        )
    {
        Direction2D providerDirection = transform.forward.TopDown3DTo2D();
        TAttackResult halfBeatAttackResult = performHalfBeatAttack(
            playerResponse, mainAttackTimedEvent, halfBeatAttackTimedEvent, mainAttackResult);
        DoubleAttackResult doubleAttackResult = processHalfBeatAttackResult(playerResponse, halfBeatAttackResult);
        if (doubleAttackResult.CorrectResponse)
        {
            // Looked up under the main event's key, so that event needs a warning entry.
            attackWarnings[mainAttackTimedEvent].ProgressRingHalfBeat?.ShowResponse(RhythmContext.TimeContext.TimeAtFrameStart);
        }
        else
        {
            attackWarnings[mainAttackTimedEvent].ProgressRingHalfBeat?.Hide();
        }
        return new CombatManager.HalfBeatAttackResult(user, mainAttackResult.CorrectResponse && doubleAttackResult.CorrectResponse, doubleAttackResult.LandedHit, attackType, doubleAttackResult.DealtDamage);
    }

    /// <summary>
    /// The indicator and rings time themselves from the attack-end event's window, from its target
    /// time to its end.
    /// </summary>
    private void ShowWarningForEvent(TimedEvent timedEvent)
    {
        TimedEvent attackEndEvent = RhythmContext.TimedEventsQueue.TimedEvents.GetNextItem(timedEvent);
        // Returning early keeps repeated prepare calls from stacking duplicate indicators.
        if (attackWarnings.ContainsKey(attackEndEvent))
        {
            return;
        }

        AttackWarningIndicator indicator = attackIndicatorComponent.CreateIndicator();
        indicator.SetAttackTime(attackEndEvent.TimeRange.TargetTime, attackEndEvent.TimeRange.End);

        // The half-beat ring is the main ring's window shifted by half a beat. For example, at 0.5
        // seconds per beat it starts 0.25 seconds after the main target time.
        AttackWarningData attackData = new AttackWarningData(
            indicator,
            indicator.CreateProgressRing(attackEndEvent.TimeRange.TargetTime, attackEndEvent.TimeRange.End, 1),
            indicator.CreateProgressRing(attackEndEvent.TimeRange.TargetTime + RhythmContext.BeatSystem.SecondsPerBeat / 2, attackEndEvent.TimeRange.End + RhythmContext.BeatSystem.SecondsPerBeat / 2, 0.25f)
        );

        attackWarnings[attackEndEvent] = attackData;
        attackWarnings[attackEndEvent].Indicator.ShowBody();
    }

    /// <summary>
    /// Throws if the key is absent, so callers either check ContainsKey or iterate over existing
    /// keys.
    /// </summary>
    private void DestroyWarningForEvent(TimedEvent timedEvent)
    {
        Destroy(attackWarnings[timedEvent].Indicator.gameObject);
        attackWarnings[timedEvent].ProgressRingMainBeat.Destroy(0);
        attackWarnings[timedEvent].ProgressRingHalfBeat?.Destroy(0);
        attackWarnings.Remove(timedEvent);
    }

    private void Interrupt()
    {
        // The keys are copied first because DestroyWarningForEvent removes entries, which would
        // break enumeration over the live key collection.
        foreach (TimedEvent timedEvent in attackWarnings.Keys.ToList())
        {
            DestroyWarningForEvent(timedEvent);
        }
        attackWarnings.Clear();
        CombatManager.UnregisterHalfBeatAttacks(User);
    }

    /// <summary>
    /// Unregisters the half-beat attack for this event even when no warning exists for it.
    /// </summary>
    public void InterruptAtEvent(TimedEvent timedEvent)
    {
        if (attackWarnings.ContainsKey(timedEvent))
        {
            DestroyWarningForEvent(timedEvent);
        }
        CombatManager.UnregisterHalfBeatLightAttack(user, timedEvent);
    }

    public void SetLoseBalanceOnParried(bool loseBalance)
    {
        loseBalanceOnParried = loseBalance;
    }

    /// <summary>
    /// Holds the visuals for one attack so they can be updated by the results and destroyed
    /// together.
    /// </summary>
    private class AttackWarningData
    {
        public AttackWarningIndicator Indicator { get; }
        public ProgressRing ProgressRingMainBeat { get; }
        public ProgressRing ProgressRingHalfBeat { get; }

        public AttackWarningData(AttackWarningIndicator indicator, ProgressRing progressRingMainBeat, ProgressRing progressRingHalfBeat)
        {
            Indicator = indicator;
            ProgressRingMainBeat = progressRingMainBeat;
            ProgressRingHalfBeat = progressRingHalfBeat;
        }
    }
}
