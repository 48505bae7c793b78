/*
 * Chains several EnemyLightAttack steps into one looping combo action. ComboAttackLogic tracks the
 * current step, which Perform and PerformWithDash run and then advance past; block, range and
 * destination queries also go to the current step. The dash-distance properties always read the
 * first step. Prepare picks the step after whichever one ended at the given event, or the first
 * step if none did, prepares it and records its start and end events. That record lets the next
 * beat find it. Start adds a window-based combo controller fed with the combo logic and the rhythm
 * context's time window manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.CharacterActionsSystem;
using MibeNo.Utility;
using UnityEngine;
using EnemySequencesSystem;
using Utility;

public class EnemyLightAttackAction : MonoBehaviour,
    IHasUser, IOneBeatAction, IInterruptableAction, ITimedAction, ICharacterAction, IHasAttackType, IAttackBlockable, IDashAttack, IMeleeDestructionAttack, IAttackRange
{
    // COMPONENTS //


    [SerializeField]
    private GameObject user;
    [SerializeField]
    private EnemyLightAttack[] comboAttacks;

    // OTHER //

    [SerializeField]
    private ValueProvider<RythmContext> rhythmContextProvider;
    /// <summary>
    /// Created in Awake from comboAttacks, so any member reading CurrentAttack or Attacks needs
    /// Awake to have run.
    /// </summary>
    private ComboAttackLogic<EnemyLightAttack> comboAttackLogic;
    /// <summary>
    /// Holds start event, end event and step for the most recent scheduled steps. It is capped at
    /// two entries and searched by end event to find which step just finished.
    /// </summary>
    private readonly List<AttackData> attackDatas = new List<AttackData>();
    private WindowBasedComboController windowBasedComboController;

    // PROPERTIES //

    public GameObject User => user;
    public string Name => gameObject.name;
    public AttackType AttackType => comboAttackLogic.CurrentAttack.AttackType;
    public float NoTargetDashDistance => comboAttacks[0].NoTargetDashDistance;
    public float MinDistanceFromTarget => comboAttacks[0].MinDistanceFromTarget;
    public float PreferredDashDistanceWithTarget => comboAttacks[0].PreferredDashDistanceWithTarget;
    private TimedEventsQueue TimedEventsQueue => rhythmContextProvider.Result.GetValue().TimedEventsQueue;

    // UNITY MESSAGES //

    private void Awake() => comboAttackLogic = new ComboAttackLogic<EnemyLightAttack>(comboAttacks);
    private void Start()
    {
        windowBasedComboController = gameObject.AddComponent<WindowBasedComboController>();
        // Start runs after every Awake, so comboAttackLogic already exists when the controller
        // receives it.
        windowBasedComboController.Init(comboAttackLogic, rhythmContextProvider.Result.GetValue().TimeWindowManager);
    }

    // PUBLIC METHODS //

    public AttackHit.Result PerformWithDash(TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time)
    {
        AttackHit.Result result = comboAttackLogic.CurrentAttack.PerformWithDash(timedEvent, direction, attackResponse, time);
        // The combo advances whatever the hit result, so the next Perform call uses the following
        // step.
        comboAttackLogic.GoToNextAttack();

        return result;
    }
    public AttackHit.Result Perform(Entity target, TimedEvent timedEvent, Vector2 direction, bool playerPerformedInput, AttackResponse attackResponse, double time)
    {
        AttackHit.Result result = comboAttackLogic.CurrentAttack.Perform(target, timedEvent, direction, attackResponse, time);
        comboAttackLogic.GoToNextAttack();

        return result;
    }
    public Vector3 GetAttackDestination(Vector2 direction, Func<RaycastHit, bool> isHitValid = null) =>
        comboAttackLogic.CurrentAttack.GetAttackDestination(direction, isHitValid);
    public IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector2 direction)
    {
        return comboAttackLogic.CurrentAttack.GetObstaclesToDestroy(direction);
    }
    public void Interrupt(object interruptionSource)
    {
        // Every step is interrupted, not only the current one, so timers started by earlier
        // Prepare calls are cancelled too. The combo position is left unchanged.
        foreach (EnemyLightAttack attack in comboAttackLogic.Attacks)
        {
            attack.Interrupt(interruptionSource);
        }
    }
    public void InterruptAtEvent(TimedEvent timedEvent)
    {
        // Only the step whose recorded end event matches is interrupted, and the combo then moves
        // past it. With no matching record, nothing is interrupted or advanced.
        AttackData attackData = attackDatas.Find(x => x.EndEvent == timedEvent);
        if (attackData != null)
        {
            attackData.Attack.InterruptAtEvent(timedEvent);
            comboAttackLogic.GoToNextAttack();
        }
    }
    /// <summary>
    /// True while any step's progress timer is running, not just the current step's.
    /// </summary>
    public bool IsInProgress() => comboAttackLogic.Attacks.Any(x => x.IsInProgress());
    public bool IsResponseCorrect(AttackResponse attackResponse) => comboAttackLogic.CurrentAttack.IsResponseCorrect(attackResponse);
    public bool IsTargetInRange(Entity entity) => comboAttackLogic.CurrentAttack.IsTargetInRange(entity);
    public void Prepare(TimedEvent timedEvent)
    {
        AttackData attackData = attackDatas.Find(x => x.EndEvent == timedEvent);
        // Example: with steps [A, B, C], if B's record ends at this event then C is prepared. If C
        // ended here, GetNextItemLooped gives the step after C in the looped sequence. With no
        // record the combo restarts at A.
        EnemyLightAttack attack = attackData != null
            ? comboAttackLogic.Attacks.GetNextItemLooped(attackData.Attack)
            : comboAttackLogic.Attacks.First();

        attack.Prepare(timedEvent);
        ScheduleAttack(timedEvent, attack);
    }
    public void VisualPrepare(TimedEvent timedEvent)
    {
        // Uses the same choice as Prepare but records nothing. Records are matched by end event,
        // so the record Prepare adds for this event, keyed by its start, does not change the
        // result.
        AttackData attackData = attackDatas.Find(x => x.EndEvent == timedEvent);
        EnemyLightAttack attack = attackData != null
            ? comboAttackLogic.Attacks.GetNextItemLooped(attackData.Attack)
            : comboAttackLogic.Attacks.First();
        attack.VisualPrepare(timedEvent);
    }

    public void ScheduleAttack(TimedEvent startEvent, EnemyLightAttack attack)
    {
        // A second scheduling for the same start event is ignored, so repeated Prepare calls for
        // one event add no duplicate records.
        if (attackDatas.Find(x => x.StartEvent == startEvent) != null)
        {
            return;
        }

        // The end event is the queue item after the start event, so Prepare for that later event
        // finds this record and continues the combo.
        TimedEvent endEvent = TimedEventsQueue.TimedEvents.GetNextItem(startEvent);
        attackDatas.Add(new AttackData(startEvent, endEvent, attack));

        // Example: after a third record is added, the oldest is dropped and only the latest two
        // remain.
        if (attackDatas.Count > 2)
        {
            attackDatas.RemoveAt(0);
        }
    }

    // ATTACK DATA CLASS //

    private class AttackData
    {
        public TimedEvent StartEvent { get; }
        public TimedEvent EndEvent { get; }
        public EnemyLightAttack Attack { get; }
        public AttackData(TimedEvent startEvent, TimedEvent endEvent, EnemyLightAttack attack)
        {
            StartEvent = startEvent;
            EndEvent = endEvent;
            Attack = attack;
        }
    }

    // COMBO CONTROLLER CLASS //

    private class WindowBasedComboController : WindowBasedComboController<EnemyLightAttack> { }
}
