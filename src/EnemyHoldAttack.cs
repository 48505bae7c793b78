/*
 * Runs an enemy's hold attack as a beat-by-beat sequence against the player: wind-up with an
 * on-screen warning, then either a plain hit or a clash, then the clash outcome. FirstBeat resets
 * the per-attack flags, starts the wind-up and creates the warning indicator that SecondBeat and
 * BreakOpponentGuard later read. SecondBeat must follow it and either strikes or engages a clash,
 * which stores the target used by ThirdBeat. ThirdBeat resolves the clash three ways: guard broken
 * by early release, opponent released in time, or the enemy releases and hits. FourthBeat, the
 * delayed-finish coroutine or Cancel end the attack; Cancel also unsubscribes every timed-event
 * callback the attack registered.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MibeNo;
using MibeNo.Audio;
using MibeNo.Utility;
using UnityEngine;
using MibeNo.CharacterActionsSystem;
using Utility;
using Utility.Events;
using MibeNo.MovementSystems;
using static TimeWindowManager;
using IAnimation = MibeNo.Animations.IAnimation;

/// <summary>
/// Derived classes pick the clash kind, animations, clashable lookup and what counts as a correct
/// player response; the type parameters name the actions fetched from the target or user when the
/// clash resolves.
/// </summary>
public abstract class EnemyHoldAttack<TGuardBrokenAction, TClashLostAction, TClashDefenseFollowUpAction> : MonoBehaviour, IEnemyHoldAttack
    where TGuardBrokenAction : ClashGuardBrokenActionBase
    where TClashLostAction : ClashLostActionBase
    where TClashDefenseFollowUpAction : ClashDefenseFollowUpBase
{
    [SerializeField] private GameObject user;

    [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField] private ValueProvider<CombatManager> combatManagerProvider;
    [SerializeField] private ValueProvider<TimeContext> timeContextProvider;

    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private CharacterMovement characterMovement;
    [SerializeField] private CharacterActionsContext characterActionsContext;
    [SerializeField] private CharacterActionBase characterAction;
    [SerializeField] private Attack attack;

    [SerializeField] private ParticleSystem earlyReleaseParticlesPrefab;
    [SerializeField] private ParticleSystem lateReleaseParticlesPrefab;

    [SerializeField] private SoundEffect clashStartSound;
    [SerializeField] private SoundEffect clashEndSuccessSound;
    [SerializeField] private SoundEffect clashEndFailSound;

    [SerializeField] private Vector2Event clashStartShakeEvent;
    [SerializeField] private Vector2Event clashWinShakeEvent;

    [SerializeField] private AttackWarningIndicator warningIndicatorPrefab;

    [SerializeField] private DashAttackLogic dashAttackLogic;
    [SerializeField] private SpawnObject_AttackComponent spawnReleaseFxCompontent;

    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private LayerMask hazardsLayer;

    /// <summary>
    /// Set only by the clash's early-release callback; while true, ThirdBeat takes the guard-broken
    /// branch and Cancel finishes the target's guard-broken action.
    /// </summary>
    private bool opponentGuardBroken;
    private bool inProgress;
    /// <summary>
    /// Set by PerformHit; makes ThirdBeat end the attack immediately instead of resolving a clash.
    /// </summary>
    private bool hitPerformed;
    /// <summary>
    /// Set when the opponent releases the clash in time in ThirdBeat.
    /// </summary>
    private bool targetDefended;
    private double attackTime;

    private GamepadVibrationsController.Vibration vibration;
    private AttackWarningIndicator warningIndicator;
    private GameplayUI gameplayUI;
    private EnemyController enemyController;
    private GameObject target;
    /// <summary>
    /// Window ID whose scheduled close is set when the guard break ends and withdrawn by Cancel.
    /// </summary>
    private const string PlayerClashFailActionID = "ClashFailed";
    private CameraNoiseController.NoiseSource cameraNoiseSource;
    private Coroutine delayedFinishCoroutine;
    /// <summary>
    /// Every OnTargetTimeReached subscription made here is recorded so Cancel can detach them all,
    /// even ones that never fired.
    /// </summary>
    private List<KeyValuePair<TimedEvent, System.Action>> timedEventsCallbacks = new();

    private ClashEvent clashEvent;
    /// <summary>
    /// The event right after the FirstBeat event; InterruptAtEvent only reacts to this one.
    /// </summary>
    private TimedEvent mainPartStartTimedEvent;

    /// <summary>
    /// Signature of a ClashManager method that starts a clash between two clashables and reports
    /// early release and interruption through the two callbacks.
    /// </summary>
    protected delegate ClashEvent ClashMethod(IClashable clashable1, IClashable clashable2, System.Action onEarlyRelease, System.Action onInterrupted, ClashEvent.Config config);

    public GameObject User => user;

    public bool InProgress => inProgress;
    /// <summary>
    /// True from FirstBeat until a hit lands or the target defends, even while the enemy still
    /// counts as in progress.
    /// </summary>
    public bool MainPartInProgress => inProgress && !hitPerformed && !targetDefended;

    public bool ClashEngaged { get; private set; }

    /// <summary>
    /// These properties read through the providers on every access rather than caching the values.
    /// </summary>
    private TimedEventsQueue TimedEventsQueue => rhythmContextProvider.Result.GetValue().TimedEventsQueue;
    private TimeWindowManager TimeWindowManager => rhythmContextProvider.Result.GetValue().TimeWindowManager;
    private LatencySettings LatencySettings => rhythmContextProvider.Result.GetValue().LatencySettings;
    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();
    private TimeContext TimeContext => timeContextProvider.Result.GetValue();

    protected abstract ClashMethod GetClashMethod(ClashManager clashManager);
    protected abstract IAnimation GetWindUpAnimation(CharacterAnimations characterAnimations);
    protected abstract CharacterAnimations.CustomStateAnimation GetReleaseAnimation(CharacterAnimations characterAnimations);
    protected abstract IAnimation GetOffenceFollowUpAnimation(CharacterAnimations characterAnimations);
    protected abstract IClashable GetClashable(GameObject target);
    protected abstract bool CorrectResponse(PlayerResponse playerResponse);
    /// <summary>
    /// Distance scale for PunishUser's knockback; a derived class can override it.
    /// </summary>
    protected virtual float LostKnockbackPower => 7.5f;

    public event System.Action<TimedEvent> OnInterruptOnEvent;

    private void Awake()
    {
        gameplayUI = Singleton<GameplayManager>.GetInstance().GameplayUI;
        cameraNoiseSource = new CameraNoiseController.NoiseSource(0.05f, 1.2f);
    }

    private void Start()
    {
        enemyController = User.GetComponent<EnemyController>();
        // ClearIndicator hides the warning when the enemy dies, is stunned or has its sequence
        // interrupted; OnDestroy removes these same handlers.
        enemyController.Entity.OnDied += ClearIndicator;
        enemyController.Stun.OnStunned += ClearIndicator;
        enemyController.SequenceController.OnSequenceInterrupted += ClearIndicator;
    }

    private void OnDestroy()
    {
        enemyController.Entity.OnDied -= ClearIndicator;
        enemyController.Stun.OnStunned -= ClearIndicator;
        enemyController.SequenceController.OnSequenceInterrupted -= ClearIndicator;
        if (warningIndicator != null) Destroy(warningIndicator.gameObject);
    }

    /// <summary>
    /// The wind-up animation is handed to AttackPrepare as a callback, so it plays when the
    /// character action system runs it rather than right here.
    /// </summary>
    private void WindUp(TimedEvent timedEvent)
    {
        characterActionsContext.AttackPrepare(characterAction, timedEvent, () =>
        {
            var windUpAnimation = GetWindUpAnimation(characterAnimations);
            windUpAnimation.Play();
        });

        // The warning targets the queue's next event, which is when the attack is meant to land.
        ShowIncomingAttackWarning(TimedEventsQueue.NextEvent);
        characterMovement.Face(CombatManager.Player.transform);
        OnStart();
    }

    protected virtual void OnStart()
    {

    }

    protected virtual void OnFinish()
    {

    }

    protected virtual ClashEvent.Config CreateClashConfig()
    {
        return new ClashEvent.Config();
    }

    /// <summary>
    /// Shared end point for every finish path, so OnFinish runs once per call, including repeated
    /// ones.
    /// </summary>
    protected void MarkFinished()
    {
        inProgress = false;
        OnFinish();
    }

    /// <summary>
    /// Skips creating a new indicator while the current one is still showing. The window starts at
    /// the event's target time plus the visual latency offset and lasts AllowedTimeAfter; e.g.
    /// target 10.0, offset 0.05, allowed-after 0.15 gives 10.05 to 10.2.
    /// </summary>
    public void ShowIncomingAttackWarning(TimedEvent attackLandEvent)
    {
        if (warningIndicator != null && warningIndicator.InProgress)
            return;

        var incomingAttackTime = attackLandEvent.TimeRange.TargetTime + LatencySettings.VisualOffsetRelativeToTimedEvents;

        warningIndicator = Instantiate(warningIndicatorPrefab, gameplayUI.WarningIndicatorsRect);
        warningIndicator.Init(timeContextProvider, rhythmContextProvider, user.transform);
        warningIndicator.transform.SetAsFirstSibling();
        warningIndicator.ShowIncomingAttack(incomingAttackTime, incomingAttackTime + attackLandEvent.TimeRange.AllowedTimeAfter);
    }

    /// <summary>
    /// Marks the hit done and schedules a finish 0.2 seconds later unless FirstBeat or Cancel stops
    /// it first.
    /// </summary>
    AttackResult PerformHit(TimedEvent timedEvent, bool requireMiss = false)
    {
        hitPerformed = true;
        delayedFinishCoroutine = StartCoroutine(DelayedFinishCoro());

        // Direction from this enemy toward the player, flattened to the top-down plane and
        // normalized; it aims obstacle clearing, target search and the attack.
        var direction = (CombatManager.Player.transform.position - user.transform.position).TopDown3DTo2D().normalized; ;

        dashAttackLogic.GetObstaclesToDestroy(direction).ToList().ForEach(obstacle =>
        {
            obstacle.Destruct();
        });

        var releaseAnimationState = GetReleaseAnimation(characterAnimations);
        releaseAnimationState.Play();
        spawnReleaseFxCompontent.OnPerform(new Entity[0]);

        var hitTargets = dashAttackLogic.GetTargetsInRange(direction.TopDown2DTo3D());
        dashAttackLogic.Perform(hitTargets, direction);

        // With requireMiss the dash still runs with the found targets, but the attack itself gets
        // an empty target list, so its result holds no hits.
        if (requireMiss)
            hitTargets = new Entity[0];

        var attackResult = attack.Perform(direction, timedEvent, null, targetsOverride: hitTargets);
        return attackResult;
    }

    /// <summary>
    /// Starts the clash and records the target so the later beats and callbacks can act on it.
    /// </summary>
    void EngageClash(GameObject target, TimedEvent timedEvent)
    {
        this.target = target;
        // Time left until the next timed event; e.g. if that event is 0.5 s away, the rumble ramps
        // from 0.1 to 0.2 over 0.5 s and lasts 0.6 s.
        var vibrationDuration = TimedEventsQueue.NextEvent.TimeRange.TargetTime - TimeContext.TimeAtFrameStart;
        clashEvent = GetClashMethod(CombatManager.ClashManager)(GetClashable(user), GetClashable(target),
            () =>
            {
                // Early release breaks the opponent's guard until the event after the one that
                // engaged the clash.
                var nextTimedEvent = TimedEventsQueue.TimedEvents.GetNextItem(timedEvent);
                BreakOpponentGuard(nextTimedEvent);
            }, () =>
            {
                // On interruption any guard-broken state on the target is finished before the
                // whole attack is cancelled.
                if (opponentGuardBroken)
                    target.GetComponentInChildren<TGuardBrokenAction>().Finish();

                Cancel();
            }, CreateClashConfig());

        attackTime = TimeContext.TimeAtFrameStart;

        clashStartSound.Play();
        clashStartShakeEvent.RaiseEvent((target.transform.position - user.transform.position).TopDown3DTo2D().normalized * 0.2f);
        Singleton<CameraNoiseController>.GetInstance().RegisterNoiseSource(cameraNoiseSource);

        // Any earlier rumble is stopped before starting this one so only one vibration handle is
        // held at a time.
        vibration?.Stop();
        vibration = null;
        vibration = Singleton<GamepadVibrationsController>.GetInstance().Rumble(null,
            AnimationCurve.Linear(0f, 0.1f, (float)vibrationDuration, 0.2f), (float)vibrationDuration + 0.1f);
    }

    /// <summary>
    /// Called from the clash's early-release callback, so it runs between SecondBeat and ThirdBeat
    /// and relies on the warning indicator and target set there.
    /// </summary>
    void BreakOpponentGuard(TimedEvent breakEndTimedEvent)
    {
        opponentGuardBroken = true;

        warningIndicator.Cancel();
        warningIndicator.ShowResponse(TimeContext.TimeAtFrameStart);

        target.GetComponentInChildren<TGuardBrokenAction>().Perform();
        clashEndFailSound.Play();
        Instantiate(earlyReleaseParticlesPrefab, target.transform.position + Vector3.up * 2.5f, Quaternion.identity).Play();
        Singleton<CameraNoiseController>.GetInstance().UnregisterNoiseSource(cameraNoiseSource);

        vibration?.Stop();
        vibration = null;

        // One-shot handler: it detaches itself and drops its entry from the tracking list, so
        // Cancel will not try to remove it again, then schedules the window close.
        void CancelEvent()
        {
            breakEndTimedEvent.OnTargetTimeReached -= CancelEvent;
            timedEventsCallbacks.Remove(new KeyValuePair<TimedEvent, System.Action>(breakEndTimedEvent, CancelEvent));
            TimeWindowManager.ScheduleCloseWindowWithResult(PlayerClashFailActionID, x =>
            {
                return null;
            });
        }

        // Subscribed and recorded together so Cancel can undo the subscription if the attack ends
        // before this event is reached.
        breakEndTimedEvent.OnTargetTimeReached += CancelEvent;
        timedEventsCallbacks.Add(new KeyValuePair<TimedEvent, System.Action>(breakEndTimedEvent, CancelEvent));
    }

    /// <summary>
    /// Pushes the enemy directly away from the target, scaled by LostKnockbackPower, and lowers its
    /// Balance when the component exists.
    /// </summary>
    void PunishUser()
    {
        var attackDifferece = target.transform.position - user.transform.position;
        user.GetComponent<IKnockbackable>().Knockback(-attackDifferece.normalized * LostKnockbackPower);

        var balance = user.GetComponent<Balance>();

        if (balance != null)
            balance.Decrease();
    }

    /// <summary>
    /// Tears down everything the attack may have started: the pending finish, timed-event handlers,
    /// the target's guard-broken action, camera noise, rumble, the warning, the scheduled window
    /// close and the attack itself.
    /// </summary>
    public void Cancel()
    {
        if (delayedFinishCoroutine != null)
            StopCoroutine(delayedFinishCoroutine);

        foreach (var timedEvent in timedEventsCallbacks)
            timedEvent.Key.OnTargetTimeReached -= timedEvent.Value;

        timedEventsCallbacks.Clear();

        if (opponentGuardBroken && target != null)
            target.GetComponentInChildren<TGuardBrokenAction>().Finish();

        Singleton<CameraNoiseController>.GetInstance().UnregisterNoiseSource(cameraNoiseSource);
        vibration?.Stop();
        vibration = null;
        MarkFinished();

        if (warningIndicator != null)
        {
            warningIndicator.Cancel();
            warningIndicator = null;
        }

        TimeWindowManager.CancelScheduleCloseWindow(PlayerClashFailActionID);
        attack.Cancel();
    }

    /// <summary>
    /// A finish still pending from a previous run is stopped so it cannot end this new attack.
    /// </summary>
    public void FirstBeat(TimedEvent timedEvent)
    {
        if (delayedFinishCoroutine != null)
            StopCoroutine(delayedFinishCoroutine);

        opponentGuardBroken = false;
        inProgress = true;
        hitPerformed = false;
        targetDefended = false;
        ClashEngaged = false;

        WindUp(timedEvent);

        mainPartStartTimedEvent = TimedEventsQueue.TimedEvents.GetNextItem(timedEvent);
    }

    /// <summary>
    /// With a correct response and valid parry positioning the clash is engaged; otherwise the
    /// enemy strikes. A correct response that fails positioning still plays the strike but forces a
    /// miss.
    /// </summary>
    public void SecondBeat(PlayerResponse playerResponse, Player player, TimedEvent timedEvent, 
        out bool clashEngaged, out bool successfulHitPerformed)
    {
        clashEngaged = false;
        successfulHitPerformed = false;

        if (playerResponse != null)
        {
            var correctResponse = CorrectResponse(playerResponse);

            if (correctResponse)
            {
                // This local attack is only a description of the light attack used for the
                // positioning check; it shadows the attack field.
                var enemyController = user.GetComponent<EnemyController>();
                var lightAttackAction = enemyController.CombatToolkit.LightAttackComboAction;
                var attack = new TimeWindowEnemyLightAttack(enemyController,
                    lightAttackAction.MinDistanceFromTarget, lightAttackAction.PreferredDashDistanceWithTarget,
                    lightAttackAction.PerformWithDash, lightAttackAction.Perform, lightAttackAction.GetObstaclesToDestroy, null);

                // Only when the positioning check returns true does the clash start; the warning
                // is then cancelled and destroyed after one second.
                if(CombatMechanics.ResolvePlayerParryPositioning(player, enemyController, attack, groundLayer, hazardsLayer))
                {
                    clashEngaged = true;
                    EngageClash(player.gameObject, timedEvent);
                    warningIndicator.Cancel();
                    Destroy(warningIndicator.gameObject, 1f);
                }
            }

            if (!clashEngaged)
            {
                var attackResult = PerformHit(timedEvent, correctResponse);
                // Counts as a successful hit only if at least one hit target did not respond
                // correctly.
                successfulHitPerformed = attackResult.TargetHits.Count(x => !x.CorrectResponse) > 0;
                warningIndicator.ShowMissed();
                Destroy(warningIndicator.gameObject, 1f);
            }
        }
        else
        {
            // No response at all: the enemy strikes with full targeting.
            var attackResult = PerformHit(timedEvent);
            successfulHitPerformed = attackResult.TargetHits.Count(x => !x.CorrectResponse) > 0;
            warningIndicator.ShowMissed();
            Destroy(warningIndicator.gameObject, 1f);
        }

        ClashEngaged = clashEngaged;
    }

    /// <summary>
    /// If the hit already landed in SecondBeat nothing is left to resolve. Otherwise the branches
    /// run in priority order: guard broken, opponent released the clash, or the enemy releases and
    /// strikes.
    /// </summary>
    public void ThirdBeat(TimedEvent timedEvent, bool opponentClashRelease, bool targetDisconnected, 
        out bool successfulResponse, out bool successfulHitPerformed)
    {
        successfulResponse = false;
        successfulHitPerformed = false;

        if (hitPerformed)
        {
            MarkFinished();
            return;
        }

        vibration?.Stop();
        vibration = null;

        // After an early release the enemy ends the target's guard-broken state and follows
        // through with a hit, and the target plays its clash-lost action.
        if (opponentGuardBroken)
        {
            target.GetComponentInChildren<TGuardBrokenAction>().Finish();
            GetOffenceFollowUpAnimation(characterAnimations).Play();

            var attackResult = PerformHit(timedEvent);
            successfulHitPerformed = attackResult.TargetHits.Count(x => !x.CorrectResponse) > 0;

            target.GetComponentInChildren<TClashLostAction>().Perform();
            return;
        }
        else if (opponentClashRelease)
        {
            if (clashEvent != null)
                clashEvent.EndClash(new ClashReleaseData(true, false));

            targetDefended = true;

            if (!targetDisconnected)
                target.GetComponentInChildren<TClashDefenseFollowUpAction>().Perform();

            user.GetComponentInChildren<TClashLostAction>().Perform();
            PunishUser();

            clashEndSuccessSound.Play();
            clashWinShakeEvent.RaiseEvent((user.transform.position - target.transform.position).normalized * 0.2f);

            vibration?.Stop();
            vibration = null;
            Singleton<GamepadVibrationsController>.GetInstance().Rumble(
                AnimationCurve.Linear(0f, 0.125f, 0.15f, 0f), AnimationCurve.Linear(0f, 0.35f, 0.3f, 0f), 0.3f);

            successfulResponse = true;
        }
        else
        {
            GetClashable(user).ReleaseClash(true);
            GetOffenceFollowUpAnimation(characterAnimations).Play();
            clashEndFailSound.Play();

            var attackResult = PerformHit(timedEvent);
            successfulHitPerformed = attackResult.TargetHits.Count(x => !x.CorrectResponse) > 0;
            target.GetComponentInChildren<TClashLostAction>().Perform();

            Instantiate(lateReleaseParticlesPrefab, target.transform.position + Vector3.up * 2.5f, Quaternion.identity).Play();
        }

        // Reached by the release and enemy-release branches; the guard-broken branch returns early
        // because BreakOpponentGuard already removed the noise.
        Singleton<CameraNoiseController>.GetInstance().UnregisterNoiseSource(cameraNoiseSource);
    }

    public void FourthBeat()
    {
        MarkFinished();
    }

    /// <summary>
    /// Waits 0.2 seconds measured in the game's time context, then ends the attack.
    /// </summary>
    IEnumerator DelayedFinishCoro()
    {
        yield return new WaitForSecondsInTimeContext(0.2f, TimeContext);
        MarkFinished();
    }

    /// <summary>
    /// Delegates to the dash logic so callers can query where this attack would end up along a
    /// direction.
    /// </summary>
    public Vector3 GetAttackDestination(Vector2 direction, System.Func<RaycastHit, bool> isHitValid = null)
    {
        return dashAttackLogic.GetAttackDestination(direction, isHitValid);
    }

    /// <summary>
    /// Only cancels the indicator; the reference stays set, so OnDestroy can still destroy its
    /// object.
    /// </summary>
    void ClearIndicator()
    {
        if (warningIndicator != null)
            warningIndicator.Cancel();
    }

    /// <summary>
    /// Interruption only counts at the main-part start event; listeners are told first, then the
    /// enemy staggers.
    /// </summary>
    public void InterruptAtEvent(TimedEvent timedEvent)
    {
        if (timedEvent == mainPartStartTimedEvent)
        {
            OnInterruptOnEvent?.Invoke(timedEvent);
            enemyController.StaggerAction.Perform();
        }
    }
}
