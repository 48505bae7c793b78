/*
 * Runs the rhythm combat loop around beat windows. Player inputs are not applied at once: they are
 * queued with BeatActionsManager as callbacks that build a PlayerResponse and call OnWindowClose.
 * Each frame, Update closes the next queued beat with no response once its deadline passes.
 * OnWindowClose resolves a whole beat in a fixed order: the player's attack, gongs and kicks,
 * enemy status ticks, ranged attacks, electric floors, overhead and grab states, the dash, melee
 * attacks, destruction and posture. It then publishes a WindowResult. Half-beat attacks between
 * beats are resolved early by a defensive input or parry, or automatically in Update. Per-window
 * fields, the recovery flag and the consecutive-hit counter carry state from one close to the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MibeNo.Audio;
using Unity.VisualScripting;
using UnityEngine;
using Utility;
using MibeNo.MovementSystems;
using static CombatManager;
using Random = System.Random;
using ValueTuple = System.ValueTuple;

public class TimeWindowManager : MonoBehaviour
{
    /// <summary>
    /// Supplies the beat queues, the time source and the BeatActionsManager. Start reads it once,
    /// so replacing it later through Set leaves the consumer on the old queues.
    /// </summary>
    [SerializeField] private RythmContext rythmContext;
    [SerializeField] private CombatManager combatManager;
    /// <summary>
    /// Read only to report whether the heavy attack is being channeled in each WindowResult. Set
    /// overwrites it with the given player's actions.
    /// </summary>
    [SerializeField] private PlayerActions playerActions;
    /// <summary>
    /// Passed with hazardsLayer to CombatMechanics.ResolvePlayerParryPositioning when a parry is
    /// matched to an enemy.
    /// </summary>
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private LayerMask hazardsLayer;
    /// <summary>
    /// Source of the electric floor damage values and the posture break settings.
    /// RecoveryTimeWindow reads its range from GameManager.Instance.GameConfig instead of this
    /// field.
    /// </summary>
    [SerializeField] private GameConfig gameConfig;
    [SerializeField] private SoundEffect successfulDodgeSound;
    [SerializeField] private PostureBreakEffects postureBreakEffects;

    /// <summary>
    /// Created in Start. It forwards each queued timed event to EnemiesDirector.OnBeat.
    /// </summary>
    private TimedEventsQueueConsumer timedEventsQueueConsumer;
    /// <summary>
    /// Increased once for each closed window or half-beat in which the player takes a hit. Only
    /// CheckPostureHit resets it, when a window closes with no hit. CheckIfPostureBreak compares it
    /// with a threshold that depends on difficulty.
    /// </summary>
    private int playerConsecutiveTakenHits;

    /// <summary>
    /// Set at the end of every OnWindowClose to whether the player lost health during that beat.
    /// While it is true, the next beat's expiry in Update and its scheduling both use
    /// RecoveryTimeWindow instead of the event's own range.
    /// </summary>
    private bool useRecoveryTimeWindow;

    /// <summary>
    /// The event whose window closed most recently. It stays null until the first close, which
    /// keeps Update's automatic half-beat branch off until then.
    /// </summary>
    private TimedEvent currentTimedEvent;
    /// <summary>
    /// True when the pending action for this beat is a dash. CanPerformDefensiveHalfBeatAction and
    /// the defensive path then refuse half-beat actions. Every window close clears it.
    /// </summary>
    private bool currentTimedEventUsedDash;
    /// <summary>
    /// The response used by the last closed window. A half-beat parry in
    /// TryCloseWindowWithPlayerInteraction is allowed only when this is null or was itself a parry.
    /// </summary>
    private PlayerResponse currentTimedPlayerResponse;
    /// <summary>
    /// Computed near the end of OnWindowClose. When true, Update performs half-beat attacks
    /// earlier, relative to the close time, instead of at the dodge window's upper bound.
    /// </summary>
    private bool currentTimedEventAutoHalfBeat;
    /// <summary>
    /// Frame-start time at which the last window closed. It sets the lower bound of the automatic
    /// half-beat time.
    /// </summary>
    private double currentTimedEventCloseTime;

    /// <summary>
    /// Events added through IgnoreEvent make CanScheduleAction report false for them. An entry is
    /// removed when that event's window closes.
    /// </summary>
    private HashSet<TimedEvent> ignoredEvents = new HashSet<TimedEvent>();

    /// <summary>
    /// Invoked at the end of OnWindowClose, after EnemiesDirector.OnWindowCloseUpdate, in this
    /// order: OnWindowClosed, then OnWindowClosedWArgs, then OnWindowClosedEnd.
    /// </summary>
    public Action OnWindowClosed { get; set; }
    public Action<WindowResult> OnWindowClosedWArgs { get; set; }
    public Action<WindowResult> OnWindowClosedEnd { get; set; }
    /// <summary>
    /// Receives the attack response used against enemy attacks. On an execution this is the
    /// accept-all response, not the player's own. It fires before any registered ranged or melee
    /// attack is performed.
    /// </summary>
    public Action<AttackResponse> OnBeforeAttacksEvaluated { get; set; }
    public Action OnAttacksEvaluated { get; set; }
    /// <summary>
    /// Raised only when Update lets a beat expire without input, after that empty window has been
    /// fully resolved.
    /// </summary>
    public Action OnCloseWithoutAction { get; set; }
    /// <summary>
    /// Raised only for half-beats resolved by player input. The automatic resolution in Update does
    /// not raise it.
    /// </summary>
    public Action<HalfBeatResult> OnHalfBeatEvaluated { get; set; }
    public Action<IReadOnlyList<EnemyController>> OnGongStunEnemies { get; set; }
    public Action<IReadOnlyList<Entity>> OnEnemiesKilledWithElectricFloor { get; set; }
    public event Action OnNewEnemiesEnterCombat;

    public TimedEvent CurrentTimedEvent => currentTimedEvent;

    private BeatActionsManager BeatActionsManager => rythmContext.BeatActionsManager;
    private TimedEventsQueue TimedEventsQueue => rythmContext.TimedEventsQueue;
    private TimeContext TimeContext => rythmContext.TimeContext;
    /// <summary>
    /// Built again on every access from the current difficulty. The range minimum is passed negated
    /// and the maximum as it is. For example, a range of 0.1 to 0.3 gives TimeWindow(-0.1, 0.3).
    /// Update then adds AllowedTimeAfter to the event's target time.
    /// </summary>
    private TimeWindow RecoveryTimeWindow
    {
        get
        {
            RangedFloat range = GameManager.Instance.GameConfig.RecoveryTimeWindowRange.GetValue(PlayerProfileManager.CurrentPlayerProfile.PlaythroughData.DifficultyLevel);
            return new TimeWindow(-range.minValue, range.maxValue);
        }
    }

    /// <summary>
    /// The consumer is added at runtime, so rythmContext must already be assigned here, either
    /// serialized or through an earlier Set call.
    /// </summary>
    private void Start()
    {
        timedEventsQueueConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        timedEventsQueueConsumer.Init(rythmContext.TimedEventsQueue, rythmContext.TimeContext, rythmContext.LatencySettings);
        timedEventsQueueConsumer.RegisterEventAction(timedEvent => combatManager.EnemiesDirector.OnBeat(timedEvent));
    }

    /// <summary>
    /// At most one stale half-beat event is dropped per frame, because only NextEvent is inspected.
    /// Automatic half-beat resolution takes precedence over beat expiry. In a frame where it runs,
    /// the expiry check waits until the next frame.
    /// </summary>
    private void Update()
    {
        TimedEvent timedEvent = TimedEventsQueue.NextEvent;
        TimedEvent halfBeatTimedEvent = rythmContext.HalfBeatTimedEventsQueue.NextEvent;

        // Drops a half-beat event more than 10 seconds past its target time, so an unconsumed
        // entry cannot block the half-beat queue indefinitely.
        if (halfBeatTimedEvent != null && halfBeatTimedEvent.TimeRange.TargetTime - TimeContext.TimeAtFrameStart < -10d)
        {
            rythmContext.HalfBeatTimedEventsQueue.RemoveEvent(halfBeatTimedEvent);
        }

        // Half-beat attacks still registered after the computed time are resolved with no player
        // input. The time is measured from the last closed beat.
        if (currentTimedEvent != null && combatManager.HalfBeatAttacksPresent() && TimeContext.TimeAtFrameStart > GetHalfBeatAutoPerformTime())
        {
            // The null matched enemy, the false flag and the null response mean the player did
            // nothing. The current frame-start time stamps the attacks.
            var halfBeatLightAttacks = combatManager.PerformRegisteredHalfBeatLightAttacks(null, false, null, TimeContext.TimeAtFrameStart);
            var halfBeatAttackResults = combatManager.PerformRegisteredHalfBeatAttacks(null);
            var halfBeatResults = halfBeatLightAttacks.Concat(halfBeatAttackResults.Select(x => x.Item2)).ToList();
            PerformHalfBeatAttacksPostureCheck(halfBeatResults);
            // Applies the balance changes queued by the half-beat hits in the same frame in which
            // they landed.
            foreach (EnemyController registeredEnemy in combatManager.RegisteredEnemies)
            {
                registeredEnemy.GetComponent<Balance>().PerformScheduledOperations();
            }
        }
        else if (timedEvent != null)
        {
            // The deadline is target time plus the recovery AllowedTimeAfter when recovering,
            // otherwise the event's TimeRange.End. For example, with a target of 10.0 and
            // AllowedTimeAfter of 0.3, the window closes on the first frame after 10.3.
            if (TimeContext.TimeAtFrameStart > (useRecoveryTimeWindow ? timedEvent.TimeRange.TargetTime + RecoveryTimeWindow.AllowedTimeAfter : timedEvent.TimeRange.End))
            {
                // Removing the event before closing it keeps the same event from being picked up
                // and closed again next frame.
                TimedEventsQueue.RemoveEvent(timedEvent);
                CloseWithoutAction(timedEvent);
            }
        }

        // For example, with a target of 10.0 and SecondsPerBeat of 0.5, the base half-beat is
        // 10.25 and the upper bound is 10.325. Without the auto flag the result is 10.325. With
        // it, and a close at 10.05, the result is 10.23, clamped between 10.2 and 10.325.
        double GetHalfBeatAutoPerformTime()
        {
            double basicHalfBeatTime = currentTimedEvent.TimeRange.TargetTime + rythmContext.BeatSystem.SecondsPerBeat / 2f;
            double dodgeWindowUpperBound = basicHalfBeatTime + 0.075f;

            return !currentTimedEventAutoHalfBeat ? dodgeWindowUpperBound : Mathf.Clamp((float)basicHalfBeatTime - 0.02f, (float)currentTimedEventCloseTime + 0.15f, (float)dodgeWindowUpperBound);
        }
    }

    /// <summary>
    /// Replaces the serialized context and the player's actions. Start builds the consumer from
    /// rythmContext, so calling this after Start does not move the consumer to the new context.
    /// </summary>
    public void Set(Player player, RythmContext rythmContext)
    {
        this.rythmContext = rythmContext;
        playerActions = player.PlayerActions;
    }

    /// <summary>
    /// Backed by a HashSet, so ignoring the same event twice has no extra effect.
    /// </summary>
    public void IgnoreEvent(TimedEvent timedEvent)
    {
        ignoredEvents.Add(timedEvent);
    }

    /// <summary>
    /// Passing a null response and no interaction makes OnWindowClose treat the beat as off-beat.
    /// </summary>
    private void CloseWithoutAction(TimedEvent timedEvent)
    {
        OnWindowClose(null, timedEvent);
        OnCloseWithoutAction?.Invoke();
    }

    /// <summary>
    /// The interaction is carried through scheduling unchanged and reaches OnWindowClose when the
    /// beat triggers.
    /// </summary>
    public void ScheduleCloseWindowWithResult(string actionID, Func<WindowContext, PlayerResponse> createResponse, PlayerWindowInteraction playerWindowInteraction = null)
    {
        ScheduleIfOnBeat(actionID, createResponse, playerWindowInteraction);
    }

    /// <summary>
    /// When half-beat attacks are pending and no dash is involved, the input is used on the
    /// half-beat at once and is not scheduled for the beat. Otherwise it is queued, and the dash
    /// flag is recorded so that later defensive inputs skip the half-beat.
    /// </summary>
    public void ScheduleCloseWindowDefensiveAction(string actionID, bool isDash, Func<WindowContext, PlayerResponse> createResponse, Func<AttackResponse> createAttackResponse)
    {
        if (!currentTimedEventUsedDash && !isDash && combatManager.HalfBeatAttacksPresent())
        {
            // The attack response is created only on the half-beat path. The scheduled path builds
            // its response later through createResponse.
            var attackResponse = createAttackResponse.Invoke();
            // The half-beat light attacks count the player's input, using the frame-start DSP
            // time.
            var halfBeatLightAttacks = combatManager.PerformRegisteredHalfBeatLightAttacks(null, true, attackResponse, SmoothDSP.ValueOnFrameStart);
            var halfBeatAttackResults = combatManager.PerformRegisteredHalfBeatAttacks(attackResponse);

            // Turns the player toward the closest shooter whose shot was blocked.
            PositionPlayerBasedOnRangedAttackBlock(halfBeatAttackResults, Singleton<GameplayManager>.GetInstance().Player);

            foreach (EnemyController registeredEnemy in combatManager.RegisteredEnemies)
            {
                registeredEnemy.GetComponent<Balance>().PerformScheduledOperations();
            }

            // Light and other half-beat results are merged so that the posture check and the event
            // see one list.
            var halfBeatResults = halfBeatLightAttacks.Concat(halfBeatAttackResults.Select(x => x.Item2)).ToList();

            PerformHalfBeatAttacksPostureCheck(halfBeatResults);

            OnHalfBeatEvaluated?.Invoke(new HalfBeatResult(halfBeatResults));

            return;
        }

        ScheduleIfOnBeat(actionID, createResponse, null);
        // Recorded after scheduling. OnWindowClose resets it to false when the beat resolves.
        currentTimedEventUsedDash = isDash;
    }

    /// <summary>
    /// Takes the closest attacker among the unblocked hits that connected and dealt damage. A hit
    /// raises the consecutive counter but never resets it. A posture break also interrupts the
    /// normal group's enemy sequences.
    /// </summary>
    private void PerformHalfBeatAttacksPostureCheck(List<CombatManager.HalfBeatAttackResult> halfBeatAttackResults)
    {
        // Distance is measured from the player's position to each attacker's CharacterMovement
        // position. FirstOrDefault gives null when nothing hit.
        var playerTakenHitClosestAttacker = halfBeatAttackResults.Where(x => !x.Blocked && x.HitConnected && x.DealtDamage).Select(x => x.User).OrderBy(x => Vector3.Distance(Singleton<GameplayManager>.GetInstance().Player.CharacterMovement.Position, x.GetComponent<CharacterMovement>().Position)).FirstOrDefault();

        if (playerTakenHitClosestAttacker != null)
        {
            playerConsecutiveTakenHits++;
        }

        if (playerTakenHitClosestAttacker != null && CheckIfPostureBreak(Singleton<GameplayManager>.GetInstance().Player))
        {
            PerformPostureBreak(Singleton<GameplayManager>.GetInstance().Player, playerTakenHitClosestAttacker);

            combatManager.EnemiesDirector.NormalGroupBrain.InterruptSequences();
        }
    }

    /// <summary>
    /// A half-beat parry is resolved immediately only when half-beat attacks are pending, the
    /// interaction carries a parry, and the last window used no response or a parry. Any other
    /// interaction is scheduled for the beat.
    /// </summary>
    public void TryCloseWindowWithPlayerInteraction(PlayerWindowInteraction playerWindowInteraction)
    {
        if ((currentTimedPlayerResponse == null || currentTimedPlayerResponse?.PlayerWindowInteraction?.TimeWindowPlayerParryInteraction != null) && playerWindowInteraction?.TimeWindowPlayerParryInteraction != null && combatManager.HalfBeatAttacksPresent())
        {
            var player = combatManager.Player.GetComponent<Player>();
            // A light block response is used for both the light and the other half-beat attacks in
            // this parry.
            var attackResponse = player.Parry.CreateAttackReponse(BlockType.Light);

            // Chooses which enemy the parry direction matches. It may knock the player back from
            // that enemy before the attacks are resolved.
            ResolvePlayerParryPositioning(playerWindowInteraction.TimeWindowPlayerParryInteraction.Direction, combatManager.RegisteredHalfBeatLightAttacks, out var matchedEnemy);

            var halfBeatLightAttacks = combatManager.PerformRegisteredHalfBeatLightAttacks(matchedEnemy, true, attackResponse, SmoothDSP.ValueOnFrameStart);
            var halfBeatAttackResults = combatManager.PerformRegisteredHalfBeatAttacks(attackResponse);

            PositionPlayerBasedOnRangedAttackBlock(halfBeatAttackResults, player);

            PerformHalfBeatAttacksPostureCheck(halfBeatLightAttacks.Concat(halfBeatAttackResults.Select(x => x.Item2)).ToList());

            foreach (EnemyController registeredEnemy in combatManager.RegisteredEnemies)
            {
                registeredEnemy.GetComponent<Balance>().PerformScheduledOperations();
            }

            // The merged list is rebuilt here. It holds the same results that the posture check
            // received.
            OnHalfBeatEvaluated?.Invoke(new HalfBeatResult(halfBeatLightAttacks.Concat(halfBeatAttackResults.Select(x => x.Item2)).ToList()));
            return;
        }

        // The factory returns null, so the scheduled callback clears beat occupation.
        // OnWindowClose still counts the beat as on-beat because the interaction is present, and
        // it turns a parry interaction into a parry response.
        ScheduleCloseWindowWithResult("window interaction", _ => null, playerWindowInteraction);
    }

    /// <summary>
    /// Only blocked shooting results count, and the one whose enemy is closest to the player is
    /// chosen. When one exists, the player turns to face that enemy.
    /// </summary>
    private void PositionPlayerBasedOnRangedAttackBlock(List<ValueTuple<GameObject, HalfBeatAttackResult>> unsortedResults, Player player)
    {
        var (closestBlockedAttacker, closestBlockedResult) = unsortedResults.Where(x => x.Item2.Blocked && x.Item2.AttackType == AttackType.Shoot).MinBy(x => Vector3.Distance(x.Item1.GetComponent<EnemyController>().CharacterMovement.Position, player.CharacterMovement.Position));

        if (closestBlockedAttacker != null || closestBlockedResult != null)
        {
            player.CharacterMovement.FacePosition(closestBlockedAttacker.GetComponent<EnemyController>().CharacterMovement.Position, false);
        }
    }

    /// <summary>
    /// onBeforeExecute runs when the beat triggers and the response is built. The callback is also
    /// handed to attack.Perform. The shot itself is deferred until OnWindowClose calls
    /// PerformAttack.
    /// </summary>
    public void ScheduleCloseWindowWithShootAttack(string actionID, Vector2 direction, ShootPowerAttackAction attack, Action onBeforeExecute = null)
    {
        ScheduleIfOnBeat(actionID, windowContext =>
        {
            onBeforeExecute?.Invoke();

            Func<WindowAttackResult> performAttack = () =>
            {
                PlayerShootAttack.AttackResult attackResult = attack.Perform(direction, windowContext.TimedEventTriggerResult.HitTimedEvent, onBeforeExecute, ignoreActionStatus: true, doDurationCoroutine: false);

                // At most one gong and one explosive obstacle are reported per shot.
                Gong[] gongsToHit = attackResult?.Gong != null ? new[] { attackResult.Gong } : Array.Empty<Gong>();
                ExplosiveBehaviour[] obstaclesExplode = attackResult?.HitExplosiveObstacle == null ? Array.Empty<ExplosiveBehaviour>() : new[] { attackResult.HitExplosiveObstacle };
                // A hit obstacle that shares its root with the hit explosive is left out, so one
                // object is not both exploded and destroyed.
                DestructibleBehaviour[] obstaclesToDestroy = attackResult?.HitObstacle == null || attackResult.HitObstacle.RootObject == attackResult.HitExplosiveObstacle?.RootObject ? Array.Empty<DestructibleBehaviour>() : new[] { attackResult.HitObstacle };

                return new WindowAttackResult
                {
                    AttackResult = attackResult == null ? null : new AttackResult(combatManager.Player, attackResult.TargetHits, attackResult.ExecutedTargets, false),
                    ObstaclesToDestroy = obstaclesToDestroy,
                    ObstaclesExplode = obstaclesExplode,
                    GongsToHit = gongsToHit
                };
            };

            // No precomputed attack result or response is given. OnWindowClose takes the result
            // from PerformAttack, after enemy death hooks are attached.
            return new PlayerResponse(null, null, attack)
            {
                PerformAttack = performAttack
            };
        }, null);
    }

    /// <summary>
    /// Only gong hits are reported back. The throw adds no attack result or obstacles to the
    /// window.
    /// </summary>
    public void ScheduleCloseWindowWithThrowAttack(string actionID, Vector2 direction, ThrowAction attack, Action onBeforeExecute = null)
    {
        ScheduleIfOnBeat(actionID, windowContext =>
        {
            onBeforeExecute?.Invoke();

            Func<WindowAttackResult> performAttack = () =>
            {
                var throwResult = attack.TryPerform(direction);

                Gong[] gongsToHit = throwResult?.HitGong != null ? new[] { throwResult.HitGong } : Array.Empty<Gong>();

                return new WindowAttackResult
                {
                    GongsToHit = gongsToHit
                };
            };

            return new PlayerResponse(null, null, attack)
            {
                PerformAttack = performAttack
            };
        }, null);
    }

    /// <summary>
    /// NextAttack is read when the beat triggers, before Perform runs inside OnWindowClose.
    /// </summary>
    public void ScheduleCloseWindowWithLightAttack(string actionID, Vector2 direction, LightAttackComboAttackAction comboAttack, Action onBeforeExecute)
    {
        ScheduleIfOnBeat(actionID, windowContext =>
        {
            onBeforeExecute?.Invoke();

            var lightAttack = comboAttack.Attack.NextAttack;

            Func<WindowAttackResult> performAttack = () =>
            {
                // Obstacles are chosen before the attack runs. The raycast filter below then
                // accepts only hits on those same obstacles.
                var obstaclesToDestroy = lightAttack.GetObstaclesToDestroy(direction);
                var lightAttackResult = comboAttack.Perform(direction, windowContext.TimedEventTriggerResult.HitTimedEvent, null, raycastHit =>
                {
                    // A hit counts only if it has a rigidbody with an ObstacleModelBehaviour whose
                    // root matches one of the chosen obstacles.
                    var obstacle = raycastHit.rigidbody?.GetComponent<ObstacleModelBehaviour>();
                    if (obstacle == null)
                        return false;

                    return obstaclesToDestroy.Any(x => obstacle.RootObject == x.RootObject);
                });
                return new WindowAttackResult
                {
                    AttackResult = lightAttackResult,
                    ObstaclesToDestroy = obstaclesToDestroy
                };
            };

            return new PlayerResponse(null, null, comboAttack)
            {
                PerformAttack = performAttack
            };
        }, null);
    }

    /// <summary>
    /// The heavy attack is looked up from the player when the beat triggers. Release happens only
    /// inside PerformAttack, with the event that the trigger hit.
    /// </summary>
    public void ScheduleCloseWindowWithHeavyAttackRelease(string actionID, Vector2 direction, Action onBeforeExecute = null)
    {
        ScheduleIfOnBeat(actionID, windowContext =>
        {
            onBeforeExecute?.Invoke();

            var player = combatManager.Player.GetComponent<Player>();
            var heavyAttack = player.PlayerActions.HeavyAttackAction;

            Func<WindowAttackResult> performAttack = () =>
            {
                var heavyAttackResult = heavyAttack.Release(direction, windowContext.TimedEventTriggerResult.HitTimedEvent);
                return new WindowAttackResult
                {
                    AttackResult = heavyAttackResult
                };
            };

            return new PlayerResponse(null, null, heavyAttack)
            {
                PerformAttack = performAttack
            };
        }, null);
    }

    /// <summary>
    /// If an action can be scheduled in the current window, any pending action is first cancelled,
    /// so the newest input replaces older ones. The check and the schedule use the same window: the
    /// recovery window while recovering, otherwise the default.
    /// </summary>
    private void ScheduleIfOnBeat(string actionID, Func<WindowContext, PlayerResponse> getResponse, PlayerWindowInteraction playerWindowInteraction)
    {
        if (BeatActionsManager.CanScheduleAction(out _, useRecoveryTimeWindow ? RecoveryTimeWindow : null))
        {
            BeatActionsManager.CancelScheduleAction();
        }

        BeatActionsManager.ScheduleAction(actionID, triggerResult =>
        {
            // The response factory runs only when the beat triggers. It sees the trigger result
            // and the currently registered attack types.
            var result = getResponse(new WindowContext(triggerResult, combatManager.registeredAttackTypes));

            // A null response releases the beat occupation. The window is still closed below, with
            // the interaction if there is one.
            if (result == null)
                BeatActionsManager.ClearBeatOccupation();

            OnWindowClose(result, triggerResult.HitTimedEvent, playerWindowInteraction);
        }, useRecoveryTimeWindow ? RecoveryTimeWindow : null);
    }

    /// <summary>
    /// Cancels only the action scheduled under this ID.
    /// </summary>
    public void CancelScheduleCloseWindow(string actionID)
    {
        BeatActionsManager.CancelScheduleAction(actionID);
    }

    /// <summary>
    /// Resolves one beat. Each step depends on the earlier ones: the player's attack lands before
    /// enemy status ticks, enemies attack after the player's response is known, and the posture
    /// check uses the combined enemy results. Every path that closes a window goes through here.
    /// </summary>
    private void OnWindowClose(PlayerResponse playerResponse, TimedEvent timedEvent, PlayerWindowInteraction playerWindowInteraction = null)
    {
        // Resets the per-window state for the event being closed. The half-beat logic in Update
        // reads it afterwards.
        currentTimedEvent = timedEvent;
        currentTimedEventUsedDash = false;
        currentTimedEventAutoHalfBeat = false;
        currentTimedEventCloseTime = TimeContext.TimeAtFrameStart;

        // CloseWithoutAction passes neither a response nor an interaction, so only expired windows
        // count as off-beat.
        bool onBeat = playerResponse != null || playerWindowInteraction != null;

        var player = combatManager.Player.GetComponent<Player>();
        // Compared with the health after all attacks to decide whether the next window uses the
        // recovery range.
        int playerHealthBeforeHits = player.Entity.CurrentHealth;

        // Snapshot taken before any damage. It selects whose deaths to hook and which enemies
        // count as killed this beat.
        var aliveEnemiesBeforeAction = combatManager.RegisteredEnemies.Where(x => x.Entity.CurrentHealth > 0).ToList();

        // Includes already dead registered enemies, so every one of them gets the status tick
        // below.
        var enemyEntities = combatManager.RegisteredEnemies.Select(x => x.GetComponent<Entity>()).ToHashSet();

        // An interaction stored on the response is used when none was passed directly.
        if (playerWindowInteraction == null && playerResponse?.PlayerWindowInteraction != null)
        {
            playerWindowInteraction = playerResponse.PlayerWindowInteraction;
        }

        // A parry interaction replaces any response with a light-block parry marked as an overhead
        // block. The original PerformAttack and DashAction are dropped.
        if (playerWindowInteraction?.TimeWindowPlayerParryInteraction != null)
        {
            playerResponse = new PlayerResponse(null, player.Parry.CreateAttackReponse(BlockType.Light), player.PlayerActions.ParryAction)
            {
                OverheadBlock = true,
                PlayerWindowInteraction = playerWindowInteraction
            };
        }

        // Stored after the parry replacement, so the half-beat parry check sees the parry
        // response.
        currentTimedPlayerResponse = playerResponse;

        // An ignore mark lasts only until that event's window closes.
        if (ignoredEvents.Contains(timedEvent))
        {
            ignoredEvents.Remove(timedEvent);
        }

        // act
        OnNewEnemiesEnterCombat?.Invoke();

        // Each enemy alive before the beat gets a handler that reports its death with this event.
        // The handlers are removed after OnAttacksEvaluated, so only deaths during this resolution
        // are reported.
        var onDiedActions = new Dictionary<EnemyController, Action>();
        foreach (EnemyController enemy in aliveEnemiesBeforeAction)
        {
            Action methodInfo = () => enemy.Entity.NotifyDiedOnRhythm(timedEvent);
            onDiedActions.Add(enemy, methodInfo);
            enemy.Entity.OnDied += methodInfo;
        }

        // player attack
        var performAttackResult = playerResponse?.PerformAttack?.Invoke();
        // A result from the deferred attack takes precedence over one given when the response was
        // built.
        var attackResult = performAttackResult?.AttackResult ?? playerResponse?.AttackResult;

        if (performAttackResult?.ObstaclesExplode != null)
        {
            foreach (ExplosiveBehaviour obstacle in performAttackResult.ObstaclesExplode)
            {
                obstacle.Explode();
            }
        }

        // Every enemy returned by a ringing gong is scheduled off balance. The status loop below
        // applies it through PerformScheduledOperations.
        if (performAttackResult?.GongsToHit != null)
        {
            List<EnemyController> gongStunned = new List<EnemyController>();
            foreach (Gong gong in performAttackResult.GongsToHit)
            {
                var enemies = gong.Ring();
                gongStunned.AddRange(enemies);
            }

            foreach (EnemyController enemy in gongStunned)
            {
                enemy.GetComponent<Balance>().ScheduleThrowOffBalance();
            }

            OnGongStunEnemies?.Invoke(gongStunned);
        }

        // Receives the interaction's kick target, which is null when there is no interaction.
        combatManager.InterruptEnemyWithKick(playerWindowInteraction?.EnemyToInterruptByKick, timedEvent);

        // enemy attacks
        foreach (Entity enemy in enemyEntities)
        {
            // For every enemy: the off-balance timer ticks down, scheduled balance changes are
            // applied, vulnerability is updated, and stun is updated with whether the player's
            // attack hit this entity.
            Balance balance = enemy.GetComponent<Balance>();
            Stun stun = enemy.GetComponentInChildren<Stun>();
            Vulnerability vulnerability = enemy.GetComponent<Vulnerability>();

            if (balance.OffBalance)
            {
                balance.DecreaseOffBalanceTimer();
            }

            balance.PerformScheduledOperations();

            // Connected means the player's attack result lists a target hit on this entity.
            bool hitConnected = attackResult != null && attackResult.TargetHits.Any(x => x.Entity == enemy);
            vulnerability.UpdateState();
            stun.UpdateState(hitConnected);
        }

        AttackResponse attackResponse;
        // When the player's attack executed at least one target, the response accepts every attack
        // and replaces the player's own response against enemy attacks.
        if (attackResult != null && attackResult.ExecutedTargets.Count > 0)
        {
            attackResponse = new AttackResponse(combatManager.Player, _ => true, true);
        }
        else
        {
            attackResponse = playerResponse?.AttackResponse;
        }

        OnBeforeAttacksEvaluated?.Invoke(attackResponse);

        // Enemy grenade routines advance before ranged attacks. UpdateGrenadeThrowRoutines runs
        // again after melee attacks.
        combatManager.UpdateGrenadeThrowRoutinesForEnemies(timedEvent);

        // enemy ranged attacks
        IReadOnlyList<IRangedDestructibleAttack.AttackResult> rangedAttacks = combatManager.PerformRegisteredRangedAttacks(timedEvent, onBeat, attackResponse, TimeContext.TimeAtFrameStart);

        // prepare position for ranged block
        IRangedDestructibleAttack.AttackResult unblockedRuleAttackResult = rangedAttacks.Where(x => x.TargetHits.Any(t => t.CorrectResponse && !t.AttackResponse.Dodge && t.Entity == player.Entity)).MinBy(x => Vector3.Distance(x.User.CharacterMovement.Position, player.CharacterMovement.Position));
        // Turns the player toward the closest ranged attacker whose hit on the player was a
        // correct response that was not a dodge.
        if (unblockedRuleAttackResult != null)
        {
            player.CharacterMovement.FacePosition(unblockedRuleAttackResult.User.CharacterMovement.Position, false);
        }

        foreach (IRangedDestructibleAttack.AttackResult rangedAttack in rangedAttacks)
        {
            // Ranged shots that struck an explosive obstacle detonate it now. Plain obstacles they
            // hit are destroyed later with the others.
            if (rangedAttack.HitExplosiveObstacle != null)
            {
                rangedAttack.HitExplosiveObstacle.Explode();
            }
        }

        // electric floor attacks
        foreach (ElectricFloorManager electricFloor in combatManager.ElectricFloorManagers)
        {
            // All floors advance their state first. Hits are read in a separate pass, so every
            // floor is updated before any damage.
            electricFloor.UpdateState(timedEvent);
        }

        // Being a set, an enemy killed where floors overlap is reported only once.
        var electricFloorKilledEnemies = new HashSet<Entity>();
        foreach (var electricFloor in combatManager.ElectricFloorManagers)
        {
            var hitsResult = electricFloor.GetHitsResult(timedEvent);

            // Floors damage nobody outside active combat.
            if (combatManager.CombatInProgress)
            {
                // Only living targets not tagged Player. Each gets a scheduled balance decrease
                // and electric damage, and is recorded if it drops to zero health.
                foreach (var target in hitsResult.HitEntities.Where(x => x.CurrentHealth > 0 && !x.CompareTag("Player")))
                {
                    target.GetComponent<EnemyController>().Balance.ScheduleDecrease(gameConfig.ElectricFloorBalanceDamage);
                    target.DealElectricDamage(gameConfig.ElectricFloorDamage);

                    if (target.CurrentHealth <= 0)
                    {
                        electricFloorKilledEnemies.Add(target);
                    }
                }
            }
        }

        if (electricFloorKilledEnemies.Count > 0)
        {
            OnEnemiesKilledWithElectricFloor?.Invoke(electricFloorKilledEnemies.ToArray());
        }

        // These outputs decide whether the dash runs and fill the clash fields of WindowResult. A
        // clash or grab attacker is also added to posture break candidates.
        combatManager.UpdateOverheadAttacksState(playerResponse, combatManager.Player.GetComponent<Player>(), timedEvent, out var overheadAnimationStarted, out var overheadBlockReleased, out var clashEngaged, out var clashAttacker);
        combatManager.UpdateGrabAttacksState(playerResponse, combatManager.Player.GetComponent<Player>(), timedEvent, out var grabAnimationStarted, out var grabBlockReleased, out var grabEngaged, out var grabAttacker);

        // The dash is skipped when an overhead or grab animation has started this beat.
        if (playerResponse?.DashAction != null && !overheadAnimationStarted && !grabAnimationStarted)
        {
            playerResponse.DashAction();
        }

        // second electric floor attack damage player
        foreach (var electricFloor in combatManager.ElectricFloorManagers)
        {
            // Hits on the player are read again after the dash, not in the enemy pass. Each hit
            // deals a fixed 1 electric damage.
            var hitsResult = electricFloor.GetHitsResult(timedEvent);

            if (combatManager.CombatInProgress)
            {
                foreach (var target in hitsResult.HitEntities.Where(x => x.CurrentHealth > 0 && x.CompareTag("Player")))
                {
                    target.DealElectricDamage(1);
                }
            }
        }

        IReadOnlyList<AttackResult> meleeAttackResults;

        // Filled by CheckPostureHit and used to aim a posture break.
        GameObject playerTakenHitClosestAttacker = null;

        // parried attack parryMatchedEnemy positioning
        EnemyController parryMatchedEnemy = null;
        // Only a parry interaction matches a light attacker. The match may knock the player back
        // before light attacks resolve.
        if (playerWindowInteraction?.TimeWindowPlayerParryInteraction != null)
        {
            var direction = playerWindowInteraction.TimeWindowPlayerParryInteraction.Direction;
            ResolvePlayerParryPositioning(direction, combatManager.RegisteredEnemyLightAttacks, out parryMatchedEnemy);
        }

        // These light attacks get the player's own response, not the accept-all response used
        // after an execution.
        var continueCombatAttackResults = combatManager.PerformRegisteredLightAttacks(parryMatchedEnemy, timedEvent, onBeat, playerResponse?.AttackResponse, TimeContext.TimeAtFrameStart);

        // enemy meleeAttack attacks
        meleeAttackResults = combatManager.PerformRegisteredMeleeAttacks(timedEvent, onBeat, attackResponse, TimeContext.TimeAtFrameStart);

        // Special attacks use the same response as melee, including the execution override.
        var specialAttacksResults = combatManager.PerformRegisteredAttacks(attackResponse);

        // Ranged results are converted to AttackResult with no executed targets, so all enemy
        // attacks share one list.
        var attackResults = meleeAttackResults.Concat(continueCombatAttackResults).Concat(rangedAttacks.Select(x => new AttackResult(x.User.gameObject, x.TargetHits, Array.Empty<Entity>(), false))).Concat(specialAttacksResults).ToList();

        // The dodge sound plays once per window, however many hits were dodged correctly.
        if (attackResults.Any(x => x.TargetHits.Count(a => a.AttackResponse != null && a.AttackResponse.Dodge && a.CorrectResponse) > 0))
        {
            successfulDodgeSound.Play();
        }

        // The second grenade routine update of the beat, this time after all attacks have
        // resolved.
        combatManager.UpdateGrenadeThrowRoutines(timedEvent);

        // perform actual destruction of projectiles
        var obstaclesToDestroy = new List<IDestructibleObject>();
        // Obstacles hit by enemy shots and obstacles from the player's attack are destroyed
        // together after all attacks.
        obstaclesToDestroy.AddRange(rangedAttacks.Where(x => x.HitObstacle != null).Select(x => (IDestructibleObject)x.HitObstacle));

        if (performAttackResult?.ObstaclesToDestroy != null)
        {
            obstaclesToDestroy.AddRange(performAttackResult.ObstaclesToDestroy);
        }

        foreach (IDestructibleObject obstacle in obstaclesToDestroy)
        {
            // Plain obstacles hit by enemy shots or the player's attack are destroyed here, after
            // every attack of the beat has resolved.
            obstacle.Destruct();
        }

        foreach (Entity enemy in enemyEntities)
        {
            // Applies balance changes scheduled during the attacks, such as electric floor
            // decreases, before posture and results are read.
            enemy.GetComponent<Balance>().PerformScheduledOperations();
        }

        // Attackers with at least one incorrect response from their target, plus any engaged clash
        // or grab attacker.
        var postureBreakConsideredAttackers = attackResults.Where(x => x.TargetHits.Count(y => !y.CorrectResponse) > 0).Select(x => x.Attacker);

        if (clashEngaged)
        {
            postureBreakConsideredAttackers = postureBreakConsideredAttackers.Append(clashAttacker);
        }

        if (grabEngaged)
        {
            postureBreakConsideredAttackers = postureBreakConsideredAttackers.Append(grabAttacker);
        }

        // Also resets the consecutive hit counter when no attacker qualifies.
        CheckPostureHit(player, postureBreakConsideredAttackers, out playerTakenHitClosestAttacker);

        var playerPostureBreak = CheckIfPostureBreak(player);
        if (playerPostureBreak)
        {
            PerformPostureBreak(player, playerTakenHitClosestAttacker);
        }

        // Raised after posture handling but while the death hooks are still attached.
        OnAttacksEvaluated?.Invoke();

        foreach (KeyValuePair<EnemyController, Action> pair in onDiedActions)
        {
            (EnemyController enemy, Action methodInfo) = pair;
            Entity enemyEntity = enemy.Entity;
            // Detaches the death handler added at the start of the beat.
            enemyEntity.OnDied -= methodInfo;
        }

        // For example, health going from 5 to 4 makes the next window use RecoveryTimeWindow.
        // Staying at 5 turns it off.
        bool playerLostHealth = combatManager.Player.GetComponent<Player>().Entity.CurrentHealth < playerHealthBeforeHits;
        useRecoveryTimeWindow = playerLostHealth;

        // The flag is false only when two things hold. First, some light or ranged double-attack
        // result has no incorrect responses. Second, the player gave no response and no
        // interaction, or parried. In every other case half-beats auto-perform early.
        bool autoHalfBeat = !((continueCombatAttackResults.Any(x => x.IsPartOfDoubleAttack && x.TargetHits.Count(y => !y.CorrectResponse) == 0) || rangedAttacks.Any(x => x.IsPartOfDoubleAttack && x.TargetHits.Count(y => !y.CorrectResponse) == 0)) && (playerResponse == null && playerWindowInteraction == null || playerWindowInteraction?.TimeWindowPlayerParryInteraction != null));
        currentTimedEventAutoHalfBeat = autoHalfBeat;

        // Killed enemies are those alive in the snapshot whose health is now at or below zero.
        WindowResult windowResult = new WindowResult(attackResult, playerResponse?.AttackResponse, attackResults, playerActions.HeavyAttackAction.IsBeingChanneled(), playerResponse?.Action, TimeContext.TimeAtFrameStart, playerResponse, overheadAnimationStarted, grabAnimationStarted, overheadBlockReleased, grabBlockReleased, timedEvent, aliveEnemiesBeforeAction.Where(x => x.Entity.CurrentHealth <= 0).ToList(), playerPostureBreak);

        // The enemies director sees the result before any subscriber callback.
        combatManager.EnemiesDirector.OnWindowCloseUpdate(timedEvent, windowResult);
        OnWindowClosed?.Invoke();
        OnWindowClosedWArgs?.Invoke(windowResult);
        OnWindowClosedEnd?.Invoke(windowResult);

        // Movements are cleared last, after every subscriber has seen the result.
        combatManager.ClearMovements();
    }

    /// <summary>
    /// The closest candidate attacker is chosen by distance to the player. Any attacker increases
    /// the counter, while none resets it to zero.
    /// </summary>
    private void CheckPostureHit(Player player, IEnumerable<GameObject> postureBreakConsideredAttackers, out GameObject playerTakenHitClosestAttacker)
    {
        playerTakenHitClosestAttacker = postureBreakConsideredAttackers.OrderBy(x => Vector3.Distance(player.CharacterMovement.Position, x.GetComponent<CharacterMovement>().Position)).FirstOrDefault();

        if (playerTakenHitClosestAttacker != null)
        {
            playerConsecutiveTakenHits++;
        }
        else
        {
            // player did not take a hit
            playerConsecutiveTakenHits = 0;
        }
    }

    /// <summary>
    /// All three conditions must hold. With a threshold of 3, the third consecutive window in which
    /// a hit is taken triggers a break while the player is alive.
    /// </summary>
    private bool CheckIfPostureBreak(Player player)
    {
        return gameConfig.PlayerPostureBreakingEnabled && player.Entity.CurrentHealth > 0 && playerConsecutiveTakenHits >= gameConfig.ConsecutiveAttacksForPlayerPostureBreak.GetValue(GlobalSettings.DifficultyLevel);
    }

    /// <summary>
    /// The knock direction points from the attacker to the player. It is flattened to top-down 2D
    /// and normalized. Hold attacks are interrupted and the break effects are triggered.
    /// </summary>
    private void PerformPostureBreak(Player player, GameObject playerTakenHitClosestAttacker)
    {
        Vector3 attackerPosition = playerTakenHitClosestAttacker.GetComponent<CharacterMovement>().Position;
        Vector3 dir = player.CharacterMovement.Position - attackerPosition;
        Vector2 dir2 = MibeNo.Utility.SpaceUtils.TopDown3DTo2D(dir).normalized;
        player.PlayerActions.PostureBreak.Perform(dir2);
        combatManager.InterruptHoldAttackCoroutines();
        postureBreakEffects.Trigger();
    }

    /// <summary>
    /// An event marked through IgnoreEvent reports false even when the beat manager would accept
    /// it. The trigger result is still returned.
    /// </summary>
    public bool CanScheduleAction(out TimedEventTriggerResult triggerResult)
    {
        bool result = BeatActionsManager.CanScheduleAction(out triggerResult, useRecoveryTimeWindow ? RecoveryTimeWindow : null);

        if (ignoredEvents.Contains(triggerResult.HitTimedEvent))
            return false;

        return result;
    }

    /// <summary>
    /// A dash queued for the current beat blocks defensive half-beat actions until the window
    /// closes.
    /// </summary>
    public bool CanPerformDefensiveHalfBeatAction()
    {
        return combatManager.HalfBeatAttacksPresent() && !currentTimedEventUsedDash;
    }

    /// <summary>
    /// When CombatMechanics matches an enemy, the player is knocked back 2 units directly away from
    /// it.
    /// </summary>
    private void ResolvePlayerParryPositioning<TAttack>(Vector2 parryDirection, IEnumerable<ITimeWindowParryableAttack<TAttack>> attacks, out EnemyController parryMatchedEnemy)
    {
        CombatMechanics.ResolvePlayerParryPositioning(parryDirection, attacks, groundLayer, hazardsLayer, out parryMatchedEnemy);

        if (parryMatchedEnemy != null)
        {
            var player = combatManager.Player.GetComponent<Player>();
            Vector3 toEnemy = parryMatchedEnemy.CharacterMovement.Position - player.CharacterMovement.Position;
            player.GetComponent<IKnockbackable>()?.Knockback(-toEnemy.normalized * 2f);
        }
    }

    /// <summary>
    /// Returned by the deferred PerformAttack. A null list means nothing of that kind, and
    /// OnWindowClose skips it.
    /// </summary>
    public class WindowAttackResult
    {
        public AttackResult AttackResult { get; set; }
        public IReadOnlyList<IDestructibleObject> ObstaclesToDestroy { get; set; }
        public IReadOnlyList<ExplosiveBehaviour> ObstaclesExplode { get; set; }
        public IReadOnlyList<Gong> GongsToHit { get; set; }
    }

    /// <summary>
    /// Passed to a response factory when the beat triggers. It holds the trigger result and the
    /// registered attack types at that moment.
    /// </summary>
    public class WindowContext
    {
        public TimedEventTriggerResult TimedEventTriggerResult { get; }
        public IReadOnlyList<CombatManager.IAttack> RegisteredAttacks { get; }
        public WindowContext(TimedEventTriggerResult timedEventTriggerResult, IReadOnlyList<CombatManager.IAttack> registeredAttacks)
        {
            TimedEventTriggerResult = timedEventTriggerResult;
            RegisteredAttacks = registeredAttacks;
        }
    }
    
    /// <summary>
    /// Wraps the merged light and other half-beat results for OnHalfBeatEvaluated.
    /// </summary>
    public class HalfBeatResult
    {
        public List<CombatManager.HalfBeatAttackResult> HalfBeatAttackResults { get; }

        public HalfBeatResult(List<HalfBeatAttackResult> halfBeatAttackResults)
        {
            HalfBeatAttackResults = halfBeatAttackResults;
        }
    }

    /// <summary>
    /// Built when the beat triggers. PerformAttack is deferred into OnWindowClose, and DashAction
    /// runs only when no overhead or grab animation started.
    /// </summary>
    public class PlayerResponse
    {
        public AttackResult AttackResult { get; }
        public AttackResponse AttackResponse { get; }
        public MibeNo.CharacterActionsSystem.ICharacterAction Action { get; }
        public PlayerWindowInteraction PlayerWindowInteraction { get; set; }
        public bool ReleasedClash { get; set; }
        public bool OverheadBlock { get; set; }
        public bool GrabBlock { get; set; }
        public bool ReleasedGrab { get; set; }
        public Func<WindowAttackResult> PerformAttack { get; set; }
        public Action DashAction { get; set; }

        public PlayerResponse(AttackResult attackResult, AttackResponse attackResponse, MibeNo.CharacterActionsSystem.ICharacterAction action)
        {
            this.AttackResult = attackResult;
            this.AttackResponse = attackResponse;
            this.Action = action;
        }
    }

    /// <summary>
    /// Read-only summary of one resolved beat, handed to the enemies director and all close
    /// callbacks.
    /// </summary>
    public class WindowResult
    {
        public AttackResult PlayerAttackResult { get; }
        public AttackResponse AttackResponse { get; }
        public IReadOnlyList<AttackResult> EnemyAttackResults { get; }
        public bool ChannelingHeavyAttack { get; }
        public MibeNo.CharacterActionsSystem.ICharacterAction Action { get; }
        public double Time { get; }
        public PlayerResponse PlayerResponse { get; }
        public bool SwordClashEngaged { get; }
        public bool GrabClashEngaged { get; }
        public bool SwordClashSuccessfulResponse { get; }
        public bool GrabClashSuccessfulResponse { get; }
        public TimedEvent TimedEvent { get; }
        public IReadOnlyList<EnemyController> KilledEnemies { get; }
        public bool PlayerPostureBreak { get; }
        /// <summary>
        /// The sword and grab engaged flags receive whether the overhead and grab animations
        /// started. The successful-response flags receive whether those blocks were released.
        /// </summary>
        public WindowResult(AttackResult playerAttackresult, AttackResponse attackResponse, IReadOnlyList<AttackResult> enemyAttackResults, bool channeling, MibeNo.CharacterActionsSystem.ICharacterAction action, double time, PlayerResponse playerResponse, bool swordClashEngaged, bool grabClashEngaged, bool swordClashSuccessfulResponse, bool grabClashSuccessfulResponse, TimedEvent timedEvent, IReadOnlyList<EnemyController> killedEnemies, bool playerPostureBreak)
        {
            PlayerAttackResult = playerAttackresult;
            AttackResponse = attackResponse;
            EnemyAttackResults = enemyAttackResults;
            ChannelingHeavyAttack = channeling;
            Action = action;
            Time = time;
            PlayerResponse = playerResponse;
            SwordClashEngaged = swordClashEngaged;
            GrabClashEngaged = grabClashEngaged;
            SwordClashSuccessfulResponse = swordClashSuccessfulResponse;
            GrabClashSuccessfulResponse = grabClashSuccessfulResponse;
            TimedEvent = timedEvent;
            KilledEnemies = killedEnemies;
            PlayerPostureBreak = playerPostureBreak;
        }
    }
}
