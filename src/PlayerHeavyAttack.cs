/*
 * Drives the player's charged heavy attack on the rhythm beat. StartChannel marks the attack
 * prepared. It starts charge particles, sound, rumble and a progress circle that shrinks until the
 * next queued event, and it spawns a timing slider that a coroutine updates each frame. Release
 * succeeds only with a timed event different from the one that started the charge: it performs the
 * hit, schedules flow gain on a kill and tears down the charge effects, and otherwise it falls
 * back to Cancel. While prepared, Update and LateUpdate keep the character facing the aim
 * direction and place a target or range marker, which any registered hide request suppresses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MibeNo.Utility;
using UnityEngine;
using Utility;
using MibeNo.MovementSystems;

public class PlayerHeavyAttack : MonoBehaviour
{
    /// <summary>
    /// InProgress stays true after Release clears Prepared for as long as the hit itself reports
    /// that it is still running.
    /// </summary>
    public bool InProgress => Prepared || heavyAttackHit.IsInProgress();
    public bool Prepared { get; private set; }
    public bool CanInterrupt => heavyAttackHit.CanInterrupt;
    public PlayerHeavyAttackHit Attack => heavyAttackHit;
    public float InitialAttackRange => initialAttackRange;
    public int InitialDamage => heavyAttackHit.InitialDamage;
    public int InitialBalanceDamage => heavyAttackHit.InitialBalanceDamage;
    public event Action OnSuccesfulRelease;

    [SerializeField] private GameObject user;
    [SerializeField] private Player player;
    [SerializeField] private PlayerHeavyAttackHit heavyAttackHit;
    [SerializeField] private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField] private CharacterAnimations characterAnimations;
    [SerializeField] private ParticleSystem chargeParticles;
    [SerializeField] private MibeNo.Audio.SoundEffect chargeSound;
    [SerializeField] private MibeNo.Audio.SoundEffect releaseSound;
    [SerializeField] private CharacterDirection characterDirection;
    [SerializeField] private Transform progressCircle;
    [SerializeField] private GameplayUI gameplayUI;
    [SerializeField] private GameObject targetIndicator;
    [SerializeField] private GameObject rangeIndicator;
    [SerializeField] private CharacterActionsController characterActionsController;
    [SerializeField] private ReachableTargetDetection reachableTargetDetection;

    /// <summary>
    /// Both scales are captured in Awake and used as the sizes the charge visuals are restored to,
    /// because the live scales get set to zero.
    /// </summary>
    [SerializeField, HideInInspector] private Vector3 originalChargeParticlesScale;
    [SerializeField, HideInInspector] private Vector3 originalProgressCircleScale;

    private Camera worldCamera;
    private Camera uiCamera;
    /// <summary>
    /// Each source object counts once, and both markers stay hidden while the set holds anything.
    /// </summary>
    private HashSet<object> hideIndicatorsRequests = new();
    private MibeNo.Audio.SoundEffect.PlayData chargeSoundData;
    private TimedEvent startChannelTimedEvent;
    private TimingSlider timingSlider;
    private Coroutine timingSliderCoroutine;
    private DashAttackLogic dashAttackLogic;
    private GamepadVibrationsController.Vibration vibration;
    /// <summary>
    /// Serialized with the two scales, so the capture in Awake runs only while this flag is still
    /// false.
    /// </summary>
    [SerializeField, HideInInspector] private bool initialized;
    /// <summary>
    /// Holds the collider radius seen in Awake, so InitialAttackRange still reports it after
    /// SetAttackRange changes the radius.
    /// </summary>
    private float initialAttackRange;
    /// <summary>
    /// Flow granted when a release leaves any hit target at zero or less health; it stays 0 until
    /// SetFlowGainOnKill is called.
    /// </summary>
    int flowGainOnKill;

    /// <summary>
    /// Both properties read the provider on every access, so they follow whatever rhythm context it
    /// currently returns.
    /// </summary>
    private TimedEventsQueue TimedEventsQueue => rhythmContextProvider.Result.GetValue().TimedEventsQueue;
    private TimeContext TimeContext => rhythmContextProvider.Result.GetValue().TimeContext;

    private void Awake()
    {
        if (!initialized)
        {
            initialized = true;
            originalChargeParticlesScale = chargeParticles.transform.localScale;
            originalProgressCircleScale = progressCircle.transform.localScale;
        }
        initialAttackRange = reachableTargetDetection.TargetDetectionCollider.radius;
        progressCircle.transform.localScale = Vector3.zero;
        worldCamera = Camera.main;
        // First throws if no camera carries the "UICamera" tag, so the scene needs one when this
        // object wakes.
        uiCamera = Camera.allCameras.First(x => x.CompareTag("UICamera"));
        targetIndicatorEnabled = false;
        rangeIndicatorEnabled = false;
        UpdateIndicators();

        dashAttackLogic = Attack.GetComponent<DashAttackLogic>();
    }

    private TimedEventsQueueConsumer timedEventsConsumer;
    private void Start()
    {
        // The consumer is added at runtime and initialized from the same rhythm context;
        // TimingSliderCoro reads its time to the next visual event.
        timedEventsConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        var context = rhythmContextProvider.Result.GetValue();
        timedEventsConsumer.Init(context.TimedEventsQueue, context.TimeContext, context.LatencySettings);
    }

    private void Update()
    {
        if (Prepared)
        {
            // While charging, the character turns every frame toward the current action direction,
            // not only the one passed to StartChannel.
            characterDirection.FaceDirection(characterActionsController.ActionDirection.TopDown2DTo3D());
        }
    }

    private bool targetIndicatorEnabled;
    private bool rangeIndicatorEnabled;
    private void LateUpdate()
    {
        targetIndicatorEnabled = Prepared;
        UpdateIndicators();
        var showRangeIndicator = false;
        if (Prepared)
        {
            var dashDirection = characterActionsController.ActionDirection.TopDown2DTo3D();
            // With no input direction the aim falls back to the facing direction, so the markers
            // still get placed and LookRotation receives a nonzero vector.
            if (dashDirection == Vector3.zero)
            {
                dashDirection = characterDirection.Direction;
            }
            // The range marker sits at the dash's maximum reach; e.g. a user at the origin facing
            // +Z with MaxDistance 6 puts it at (0, 0, 6).
            rangeIndicator.transform.position = user.transform.position + dashDirection * dashAttackLogic.MaxDistance;
            rangeIndicator.transform.rotation = Quaternion.LookRotation(dashDirection);
            var entityInRange = dashAttackLogic.GetTargetsInRange(dashDirection).FirstOrDefault();
            // Only one marker shows: the range marker when the dash reaches nobody, otherwise the
            // target marker on the first entity found.
            if (entityInRange == null)
            {
                targetIndicatorEnabled = false;
                showRangeIndicator = true;
            }
            else
            {
                targetIndicator.transform.position = entityInRange.transform.position;
            }
        }
        rangeIndicatorEnabled = showRangeIndicator;
        UpdateIndicators();
    }

    public void StartChannel(Vector2 direction, TimedEvent timedEvent)
    {
        startChannelTimedEvent = timedEvent;
        characterDirection.FaceDirection(direction.TopDown2DTo3D());
        chargeParticles.Play();
        chargeParticles.transform.localScale = Vector3.zero;
        chargeParticles.transform.DOScale(originalChargeParticlesScale, 0.4f);
        characterAnimations.ThrustPrepare.Play();
        chargeSoundData = chargeSound.Play();
        Prepared = true;
        // The charge lasts until the event after the start event in the queue; e.g. a next target
        // time of 10.5 at precise time 10.0 gives 0.5 s.
        var newEvent = TimedEventsQueue.TimedEvents.GetNextItem(timedEvent);
        var remainingTime = (float)(newEvent.TimeRange.TargetTime - TimeContext.PreciseTime);
        // Reset to full size before tweening, so a restarted charge always shrinks from the
        // authored scale to zero over the remaining time.
        progressCircle.localScale = originalProgressCircleScale;
        progressCircle.DOScale(0, remainingTime);
        vibration?.Stop();
        vibration = null;
        // The high-frequency rumble ramps from 0.08 to 0.4 and runs 0.1 s past the release point,
        // which is 0.6 s in the 0.5 s example.
        vibration = Singleton<GamepadVibrationsController>.GetInstance().Rumble(
            lowFrequencyCurve: null,
            highFrequencyCurve: AnimationCurve.Linear(0, 0.08f, remainingTime + 0.1f, 0.4f), duration: remainingTime + 0.1f);
        
        if (gameplayUI == null)
        {
            gameplayUI = FindObjectOfType<GameplayUI>();
        }
        // Removes any slider left from an earlier charge before spawning a new one.
        HideTimingSlider();
        timingSlider = gameplayUI.SpawnTimingSlider();
        timingSlider.Configure(false);
        timingSliderCoroutine = StartCoroutine(TimingSliderCoro());
    }

    public AttackResult Release(Vector2 direction, TimedEvent timedEvent)
    {
        if (!Prepared)
        {
            return null;
        }
        
        // Releasing on the same event that started the charge, or with no timed event on either
        // side, counts as no release: the charge is cancelled and null is returned.
        if (timedEvent == startChannelTimedEvent || timedEvent == null || startChannelTimedEvent == null)
        {
            Cancel();
            return null;
        }

        characterDirection.FaceDirection(direction.TopDown2DTo3D());
        vibration?.Stop();
        vibration = null;

        AttackResult attackResult = heavyAttackHit.Perform(direction, timedEvent, null);
        // Health is read after Perform, so a target counts as killed when this hit has brought it
        // to zero or below.
        if (attackResult.TargetHits.Any(x => x.Entity.CurrentHealth <= 0))
        {
            player.Flow.ScheduleFlowGain(flowGainOnKill);
        }
        characterAnimations.Thrust.Play();
        chargeParticles.Stop();
        FadeOutChargeSound();
        HideTimingSlider();
        releaseSound.Play();
        Prepared = false;
        // Subscribers are told only here, never on Cancel or on the early null returns.
        OnSuccesfulRelease?.Invoke();

        return attackResult;
    }

    /// <summary>
    /// Undoes the charge visuals and audio and plays the cancel animation; the progress circle is
    /// zeroed at once instead of tweened.
    /// </summary>
    public void Cancel()
    {
        Prepared = false;
        vibration?.Stop();
        vibration = null;
        progressCircle.transform.localScale = Vector3.zero;
        chargeParticles.Stop();
        characterAnimations.HeavyAttackCancelPrepare.Play();
        FadeOutChargeSound();
        HideTimingSlider();
    }

    public void SetAttackRange(float range)
    {
        reachableTargetDetection.TargetDetectionCollider.radius = range;
    }



    public void OverrideDamage(int damage)
    {
        Attack.OverrideDamage(damage);
    }

    public void ClearDamageOverride()
    {
        Attack.ClearDamageOverride();
    }

    public void OverrideBalanceDamage(int balanceDamage)
    {
        Attack.OverrideBalanceDamage(balanceDamage);
    }

    public void ClearBalanceDamageOverride()
    {
        Attack.ClearBalanceDamageOverride();
    }

    public void SetFlowGainOnKill(int flowGain)
    {
        flowGainOnKill = flowGain;
    }

    /// <summary>
    /// A source registered twice still needs only one unregister, since the set holds it once.
    /// </summary>
    public void RegisterHideIndicatorsRequest(object requestSource)
    {
        hideIndicatorsRequests.Add(requestSource);
        UpdateIndicators();
    }

    public void UnregisterHideIndicatorsRequest(object requestSource)
    {
        hideIndicatorsRequests.Remove(requestSource);
        UpdateIndicators();
    }

    private void UpdateIndicators()
    {
        targetIndicator.gameObject.SetActive(targetIndicatorEnabled && hideIndicatorsRequests.Count == 0);
        rangeIndicator.gameObject.SetActive(rangeIndicatorEnabled && hideIndicatorsRequests.Count == 0);
    }

    private void FadeOutChargeSound()
    {
        // A null handle means the charge sound was never played or has already been faded, so a
        // second call does nothing.
        if (chargeSoundData == null)
        {
            return;
        }
        foreach (var soundContext in chargeSoundData.GetAllAudioContexts())
        {
            var audioSource = soundContext.AudioSource;
            if (audioSource != null)
            {
                // Each source fades to silence over 0.15 s, and the tween is killed when that
                // sound finishes so it does not outlive its source.
                var tween = audioSource.DOFade(0, 0.15f);
                soundContext.OnFinished += () => tween.Kill();
            }
        }
        chargeSoundData = null;
    }

    private IEnumerator TimingSliderCoro()
    {
        timingSlider.PlayShowAnim();
        while (true)
        {
            // The slider follows a point 2.5 units above the user, projected through the world
            // camera's viewport into the UI camera's screen space.
            var screenPos = (Vector2)uiCamera.ViewportToScreenPoint(worldCamera.WorldToViewportPoint(user.transform.position + Vector3.up * 2.5f));
            timingSlider.SetPositionAndLength(screenPos, 80f);
            var startTime = (float) TimedEventsQueue.LastRemovedEvent.TimeRange.TargetTime;
            var startWindow = TimedEventsQueue.LastRemovedEvent.TimeRange.AllowedTimeAfter;
            var endTime = (float)TimedEventsQueue.NextEvent.TimeRange.TargetTime;
            var endWindow = TimedEventsQueue.NextEvent.TimeRange.AllowedTimeAfter;
            // result places the next beat between the end of the last event's window and the end
            // of the next event's window; e.g. last at 1.0 and next at 2.0, each with 0.1 after,
            // gives InverseLerp(1.1, 2.1, 2.0) = 0.9.
            var result = Mathf.InverseLerp(startTime + startWindow, endTime + endWindow, endTime);
            // Progress climbs toward result as the time to the next visual event falls within one
            // beat; with 0.5 s per beat and 0.25 s left it is (1 - 0.5) * 0.9 = 0.45.
            var slider = (1f - timedEventsConsumer.GetTimeToNextVisualEvent() / rhythmContextProvider.Result.GetValue().BeatSystem.SecondsPerBeat) * result;
            timingSlider.SetProgress(slider);
            timingSlider.SetTargetPosition(result);
            yield return null;
        }
    }

    private void HideTimingSlider()
    {
        // The coroutine is stopped before the slider is destroyed, because it writes to the slider
        // every frame.
        if(timingSliderCoroutine != null)
        {
            StopCoroutine(timingSliderCoroutine);
            timingSliderCoroutine = null;
        }
        if(timingSlider != null)
        {
            Destroy(timingSlider.gameObject);
            timingSlider = null;
        }
    }
}
