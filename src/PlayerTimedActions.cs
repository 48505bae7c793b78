/*
 * Builds in Awake one scheduling object per player action, each bound to the rhythm context's
 * TimeWindowManager and BeatActionsManager and identified by a string ID. Callers ask CanSchedule,
 * then call ScheduleIfOnBeat, and can later call CancelSchedule or ask OccupiesBeat under that
 * same ID. Most actions register a callback that the time window manager invokes with a window
 * context; the callback runs the player action and returns a PlayerResponse describing the attack
 * or defence. The nested classes differ in how that callback is built: TimedAction checks a
 * condition and builds a response, while LightAttackTimedAction and CustomTimedAction hand
 * scheduling to dedicated TimeWindowManager methods.
 */
using System;
using System.Linq;
using UnityEngine;
using MibeNo.MovementSystems;

public class PlayerTimedActions : MonoBehaviour
{
    [SerializeField]
    private GameObject user;
    [SerializeField]
    private PlayerActions playerActions;
    [SerializeField]
    private ValueProvider<RythmContext> rythmContextProvider;
    /// <summary>
    /// Each property re-resolves the provider. Awake reads the context once per action and stores
    /// that object inside each wrapper.
    /// </summary>
    private RythmContext RythmContext => rythmContextProvider.Result.GetValue();
    private TimeWindowManager TimeWindowManager => rythmContextProvider.Result.GetValue().TimeWindowManager;
    private BeatActionsManager BeatActionsManager => rythmContextProvider.Result.GetValue().BeatActionsManager;

    public ITimedAction<Vector2> LightAttack { get; private set; }
    public TimedAction<Vector2> HeavyPrepare { get; private set; }
    public CustomTimedAction<Vector2> HeavyRelease { get; private set; }
    public TimedAction ClashRelease { get; private set; }
    public TimedAction GrabClashRelease { get; private set; }
    public CustomTimedAction<Vector2> Parry { get; private set; }
    public CustomTimedAction<Vector2> KickAttack { get; private set; }
    public CustomTimedAction<IDirectionalAttack> FlayAttack { get; private set; }
    public CustomTimedAction<Vector2> ShootAttack { get; private set; }
    public CustomTimedAction<Vector2> Throw { get; private set; }
    public CustomTimedAction<Vector2> DashOrJump { get; private set; }
    
    /// <summary>
    /// This event is raised from the kick's window callback with the kick result and the window's
    /// hit timed event.
    /// </summary>
    public event Action<AttackResult, TimedEvent> KickPerformed;

    private void Awake()
    {
        // Light attacks use their own wrapper, so the combo action is scheduled through a
        // dedicated TimeWindowManager method.
        LightAttack = new LightAttackTimedAction("LightAttack", RythmContext, playerActions.LightAttackAction);

        // The CanStartChannel condition is checked when the window callback runs. Channeling then
        // starts, and null is returned as the response, the same value ScheduleIfOnBeat returns
        // when the condition fails.
        HeavyPrepare = CreateTimedAction<Vector2>(
            "HeavyPrepare",
            playerActions.HeavyAttackAction.CanStartChannel,
            (direction, triggerResult) =>
            {
                playerActions.HeavyAttackAction.StartChannel(direction, triggerResult.HitTimedEvent);

                return null;
            }
        );

        // Release is allowed only when a window can be scheduled and the heavy attack can release.
        // Because of the short-circuit &&, CanRelease is not consulted when the window check
        // fails.
        HeavyRelease = new CustomTimedAction<Vector2>(
            "HeavyRelease",
            RythmContext,
            (id, direction) => TimeWindowManager.ScheduleCloseWindowWithHeavyAttackRelease(id, direction),
            (out TimedEventTriggerResult scheduleResult) => TimeWindowManager.CanScheduleAction(out scheduleResult) && playerActions.HeavyAttackAction.CanRelease()
        );

        // When the callback runs, a clash must still be in progress. The response blocks any
        // attack type that the Light block type counters and marks the clash as released.
        ClashRelease = CreateTimedAction(
            "ClashRelease",
            () => playerActions.Clash.IsInProgress(),
            () =>
            {
                playerActions.Clash.ReleaseClash(true);

                return new TimeWindowManager.PlayerResponse(
                    null,
                    new AttackResponse(
                        user.gameObject,
                        attackType => AttackBlockRelations.IsBlockTypeCorrect(attackType, BlockType.Light)
                    ),
                    playerActions.Clash
                )
                {
                    ReleasedClash = true
                };
            }
        );

        // Grab clashes follow the same pattern, but the response accepts every attack type and
        // sets ReleasedGrab instead.
        GrabClashRelease = CreateTimedAction(
            "GrabClashRelease",
            () => playerActions.GrabClash.IsInProgress(),
            () =>
            {
                playerActions.GrabClash.ReleaseClash(true);

                return new TimeWindowManager.PlayerResponse(
                    null,
                    new AttackResponse(
                        user.gameObject,
                        _ => true,
                        true
                    ),
                    playerActions.GrabClash
                )
                {
                    ReleasedGrab = true
                };
            }
        );

        // Unlike most actions, the parry runs immediately when scheduled, and then the window
        // manager is asked to close the window with a parry interaction carrying the direction.
        // Scheduling is also allowed when a defensive half-beat action is possible; in that case
        // the trigger result is whatever the failed CanScheduleAction call produced.
        Parry = new CustomTimedAction<Vector2>(
            "Parry",
            RythmContext,
            (actionID, direction) =>
            {
                playerActions.ParryAction.Perform(direction);
                TimeWindowManager.TryCloseWindowWithPlayerInteraction(
                    new PlayerWindowInteraction
                    {
                        TimeWindowPlayerParryInteraction = new TimeWindowPlayerParryInteraction(direction)
                    });
            },
            (out TimedEventTriggerResult triggerResult) => TimeWindowManager.CanScheduleAction(out triggerResult) ||
                                                           TimeWindowManager.CanPerformDefensiveHalfBeatAction()
        );

        // This is a defensive action with two callbacks: the first receives the window context and
        // builds a full PlayerResponse, and the second performs a dash directly and returns only a
        // dodge response. The schedule check groups as (window and dash possible) or (window and
        // grab attack engaged), so a grab engagement allows scheduling even when the dash cannot
        // perform. The out value comes from whichever CanScheduleAction call ran last.
        DashOrJump = new CustomTimedAction<Vector2>(
            "DashOrJump",
            RythmContext,
            (actionID, direction) =>
            {
                TimeWindowManager.ScheduleCloseWindowDefensiveAction(
                    actionID,
                    true,
                    windowContext =>
                    {
                        BlockType responseBlockType;
                        Action dashAction = null;
                        // A jump over a sweep needs no direction input, an available sweep parry,
                        // and at least one registered Sweep attack that reaches the player. In
                        // every other case the player dodges.
                        if (direction == Vector2.zero && playerActions.SweepParryAction.CanPerform() &&
                            windowContext.RegisteredAttacks.Any(x =>
                                x.AttackType == AttackType.Sweep && x.IsTargetInRange(user.GetComponent<Entity>())))
                        {
                            playerActions.SweepParryAction.Perform(direction);
                            responseBlockType = BlockType.Jump;
                        }
                        else
                        {
                            // The dash is only wrapped in a closure on the response, not performed
                            // here. Direction and clash state are copied when this callback runs,
                            // so the later call uses those values.
                            var dashDir = direction;
                            var clashInProgress = playerActions.Clash.InProgress;
                            dashAction = () => playerActions.DashAction.Perform(dashDir, true, clashInProgress);
                            responseBlockType = BlockType.Dodge;
                        }

                        AttackResponse attackResponse = new AttackResponse(
                            user,
                            attackType => AttackBlockRelations.IsBlockTypeCorrect(attackType, responseBlockType),
                            dodge: responseBlockType == BlockType.Dodge
                        );
                        // Whichever branch was taken, the response is tied to ParryAction and
                        // flagged GrabBlock. DashAction stays null after a sweep parry.
                        return new TimeWindowManager.PlayerResponse(null, attackResponse, playerActions.ParryAction)
                        {
                            DashAction = dashAction,
                            GrabBlock = true
                        };
                    },
                    () =>
                    {
                        // The fallback dash passes false for both flags and always answers as a
                        // dodge.
                        playerActions.DashAction.Perform(direction, false, false);

                        return new AttackResponse(
                            user,
                            attackType => AttackBlockRelations.IsBlockTypeCorrect(attackType, BlockType.Dodge),
                            dodge: true
                        );
                    });
            },
            (out TimedEventTriggerResult triggerResult) => (TimeWindowManager.CanScheduleAction(out triggerResult) &&
                                                            playerActions.DashAction.CanPerform(true)) ||
                                                           TimeWindowManager.CanScheduleAction(out triggerResult) &&
                                                           Singleton<GameplayManager>.GetInstance().CombatManager
                                                               .GrabAttackEngagePresent()
        );

        KickAttack = new CustomTimedAction<Vector2>(
            "Kick",
            RythmContext,
            (id, direction) => TimeWindowManager.ScheduleCloseWindowWithResult(
                id,
                windowContext =>
                {
                    // The kick runs inside the window callback with no finish callback, and its
                    // result is also returned as the response's attack result.
                    var result = playerActions.KickAttackAction.Perform(direction, null);
                    KickPerformed?.Invoke(result, windowContext.TimedEventTriggerResult.HitTimedEvent);
                    
                    // Only the first hit target's enemy is offered for interruption; with no
                    // result or no hits, this is null.
                    EnemyController enemyController = result == null || result.TargetHits.Count == 0 ? null : result.TargetHits.First().Entity.GetComponent<EnemyController>();
                    PlayerWindowInteraction playerWindowInteraction = new PlayerWindowInteraction
                    {
                        EnemyToInterruptByKick = enemyController
                    };
                    return new TimeWindowManager.PlayerResponse(result, null, playerActions.KickAttackAction)
                        { PlayerWindowInteraction = playerWindowInteraction };
                })
        );

        // Shoot and throw pass no custom check, so CanSchedule falls back to
        // TimeWindowManager.CanScheduleAction alone.
        ShootAttack = new CustomTimedAction<Vector2>(
            "Shoot",
            RythmContext,
            (id, direction) => TimeWindowManager.ScheduleCloseWindowWithShootAttack(
                id,
                direction,
                playerActions.ShootAttackAction));

        Throw = new CustomTimedAction<Vector2>(
            "Throw",
            RythmContext,
            (id, direction) => TimeWindowManager.ScheduleCloseWindowWithThrowAttack(
                id,
                direction,
                playerActions.ThrowAction));
    }

    /// <summary>
    /// These helpers only supply this component's RythmContext. The overloads differ in how much of
    /// the parameters and trigger data the response callback sees.
    /// </summary>
    private TimedAction CreateTimedAction(string actionID, Func<bool> canPerform,
        Func<TimeWindowManager.PlayerResponse> getResponse)
    {
        return new TimedAction(actionID, canPerform, getResponse, RythmContext);
    }

    private TimedAction<TParams> CreateTimedAction<TParams>(string actionID, Func<bool> canPerform,
        Func<TParams, TimedEventTriggerResult, TimeWindowManager.PlayerResponse> getResponse)
    {
        return new TimedAction<TParams>(actionID, canPerform, getResponse, RythmContext);
    }

    private TimedAction<TParams> CreateTimedAction<TParams>(string actionID, Func<bool> canPerform,
        Func<TParams, TimeWindowManager.PlayerResponse> getResponse)
    {
        return new TimedAction<TParams>(actionID, canPerform, getResponse, RythmContext);
    }

    /// <summary>
    /// This generic action defers both its condition and its response until the window callback
    /// runs. Its constructors adapt simpler delegate shapes to the full (parameters, window
    /// context) form.
    /// </summary>
    public class TimedAction<TParams> : ITimedAction<TParams>
    {
        private string ID { get; }
        private Func<TParams, TimeWindowManager.WindowContext, bool> CanPerform { get; }
        private Func<TParams, TimeWindowManager.WindowContext, TimeWindowManager.PlayerResponse> GetResponse { get; }
        private RythmContext RythmContext { get; }
        private TimeWindowManager TimeWindowManager => RythmContext.TimeWindowManager;
        private BeatActionsManager BeatActionsManager => RythmContext.BeatActionsManager;

        public TimedAction(string id, Func<TParams, TimeWindowManager.WindowContext, bool> canPerform,
            Func<TParams, TimeWindowManager.WindowContext, TimeWindowManager.PlayerResponse> getResponse,
            RythmContext rythmContext)
        {
            ID = id;
            CanPerform = canPerform;
            GetResponse = getResponse;
            RythmContext = rythmContext;
        }

        /// <summary>
        /// This constructor adapts a condition that ignores its inputs and a response that needs
        /// only the trigger result taken from the window context.
        /// </summary>
        public TimedAction(string id, Func<bool> canPerform,
            Func<TParams, TimedEventTriggerResult, TimeWindowManager.PlayerResponse> getResponse,
            RythmContext rythmContext)
        {
            ID = id;
            CanPerform = (_, __) => canPerform();
            GetResponse = (tParams, windowContext) => getResponse(tParams, windowContext.TimedEventTriggerResult);

            RythmContext = rythmContext;
        }

        /// <summary>
        /// This constructor adapts a response that ignores the window context and chains to the
        /// full constructor.
        /// </summary>
        public TimedAction(string id, Func<bool> canPerform,
            Func<TParams, TimeWindowManager.PlayerResponse> getResponse,
            RythmContext rythmContext) : this(id, (_, __) => canPerform(), (parameters, _) => getResponse(parameters),
            rythmContext)
        {
        }

        /// <summary>
        /// Scheduling only registers a callback under ID. When the manager invokes it, a failing
        /// condition returns null without running onBeforeExecute; otherwise onBeforeExecute runs
        /// right before the response is built.
        /// </summary>
        public virtual void ScheduleIfOnBeat(TParams parameters, Action onBeforeExecute = null)
        {
            TimeWindowManager.ScheduleCloseWindowWithResult(ID, windowContext =>
            {
                if (!CanPerform(parameters, windowContext))
                {
                    return null;
                }

                onBeforeExecute?.Invoke();
                return GetResponse(parameters, windowContext);
            });
        }

        /// <summary>
        /// Only the window manager is consulted here; the action's own condition is not checked
        /// until the callback runs.
        /// </summary>
        public bool CanSchedule(out TimedEventTriggerResult triggerResult)
        {
            return TimeWindowManager.CanScheduleAction(out triggerResult);
        }

        /// <summary>
        /// Cancellation and beat occupancy are both keyed by ID alone.
        /// </summary>
        public void CancelSchedule()
        {
            TimeWindowManager.CancelScheduleCloseWindow(ID);
        }

        public bool OccupiesBeat()
        {
            return BeatActionsManager.BeatOccupiedBy(ID);
        }
    }

    /// <summary>
    /// This is a parameterless wrapper over TimedAction&lt;object&gt;, which receives default, that
    /// is null, as its parameter and ignores it.
    /// </summary>
    public class TimedAction
    {
        private TimedAction<object> timedActionT;

        public TimedAction(string id, Func<bool> canPerform, Func<TimeWindowManager.PlayerResponse> getResponse,
            RythmContext rythmContext)
        {
            timedActionT = new TimedAction<object>(id, canPerform, _ => getResponse(), rythmContext);
        }

        public void ScheduleIfOnBeat(Action onBeforeExecute = null)
        {
            timedActionT.ScheduleIfOnBeat(default, onBeforeExecute);
        }

        public bool CanSchedule(out TimedEventTriggerResult triggerResult)
        {
            return timedActionT.CanSchedule(out triggerResult);
        }

        public void CancelSchedule()
        {
            timedActionT.CancelSchedule();
        }

        public bool OccupiesBeat()
        {
            return timedActionT.OccupiesBeat();
        }
    }

    /// <summary>
    /// Here CanSchedule also requires the combo action to be able to perform, and scheduling passes
    /// onBeforeExecute through to the manager.
    /// </summary>
    public class LightAttackTimedAction : ITimedAction<Vector2>
    {
        private string ID { get; }
        private RythmContext RythmContext { get; }
        private LightAttackComboAttackAction LightAttack { get; }
        private TimeWindowManager TimeWindowManager => RythmContext.TimeWindowManager;
        private BeatActionsManager BeatActionsManager => RythmContext.BeatActionsManager;

        public LightAttackTimedAction(string id, RythmContext rythmContext,
            LightAttackComboAttackAction lightAttack)
        {
            ID = id;
            RythmContext = rythmContext;
            LightAttack = lightAttack;
        }

        public void ScheduleIfOnBeat(Vector2 direction, Action onBeforeExecute = null)
        {
            TimeWindowManager.ScheduleCloseWindowWithLightAttack(ID, direction, LightAttack, onBeforeExecute);
        }

        public bool CanSchedule(out TimedEventTriggerResult triggerResult)
        {
            return TimeWindowManager.CanScheduleAction(out triggerResult) && LightAttack.CanPerform();
        }

        public void CancelSchedule()
        {
            TimeWindowManager.CancelScheduleCloseWindow(ID);
        }

        public bool OccupiesBeat()
        {
            return BeatActionsManager.BeatOccupiedBy(ID);
        }
    }

    public class CustomTimedAction<TArg> : ITimedAction<TArg>
    {
        /// <summary>
        /// A custom delegate type is needed because the check returns its trigger result through an
        /// out parameter, which Func cannot express.
        /// </summary>
        public delegate bool CustomCanScheduleAction(out TimedEventTriggerResult timedEventTriggerResult);

        private CustomCanScheduleAction customCanSchedule;
        private string ID { get; }
        private RythmContext RythmContext { get; }
        private Action<string, TArg> ScheduleAction { get; }
        private TimeWindowManager TimeWindowManager => RythmContext.TimeWindowManager;
        private BeatActionsManager BeatActionsManager => RythmContext.BeatActionsManager;

        public CustomTimedAction(string id, RythmContext rythmContext, Action<string, TArg> scheduleAction,
            CustomCanScheduleAction customCanSchedule = null)
        {
            ID = id;
            RythmContext = rythmContext;
            ScheduleAction = scheduleAction;
            this.customCanSchedule = customCanSchedule;
        }

        /// <summary>
        /// The scheduling delegate receives the ID and the argument and decides on its own what to
        /// register under that ID.
        /// </summary>
        public void ScheduleIfOnBeat(TArg arg, Action onBeforeExecute = null)
        {
            ScheduleAction(ID, arg);
        }

        /// <summary>
        /// Without a custom check, TimeWindowManager.CanScheduleAction alone decides.
        /// </summary>
        public bool CanSchedule(out TimedEventTriggerResult triggerResult)
        {
            return customCanSchedule == null
                ? TimeWindowManager.CanScheduleAction(out triggerResult)
                : customCanSchedule(out triggerResult);
        }

        public void CancelSchedule()
        {
            TimeWindowManager.CancelScheduleCloseWindow(ID);
        }

        public bool OccupiesBeat()
        {
            return BeatActionsManager.BeatOccupiedBy(ID);
        }
    }

    /// <summary>
    /// This surface is implemented by TimedAction&lt;TParams&gt;, LightAttackTimedAction and
    /// CustomTimedAction: check, schedule, cancel, and query beat occupancy.
    /// </summary>
    public interface ITimedAction<TParams>
    {
        void CancelSchedule();
        bool CanSchedule(out TimedEventTriggerResult triggerResult);
        bool OccupiesBeat();
        void ScheduleIfOnBeat(TParams parameters, Action onBeforeExecute = null);
    }
}
