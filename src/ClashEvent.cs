/*
 * Runs one clash between two IClashable participants. Initiate turns them to face each other,
 * moves them apart to a configured gap, disables their physics movement and starts sparks, a ring
 * effect, a sound and optionally a timing slider. Both participants receive the same end callback,
 * which EndClash can also trigger; whichever call comes first re-enables movement, releases both,
 * stops the effects, reports a ClashResult and despawns, and later calls do nothing. While the
 * clash lasts, the sparks follow the midpoint above the two rigidbodies and the slider shows
 * timing between rhythm events.
 */
using System;
using System.Collections;
using System.Linq;

using DG.Tweening;
using UnityEngine;
using MibeNo.Audio;
using MibeNo.Utility;
using MibeNo.MovementSystems;

public class ClashEvent : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem clashSparksParticles;

    [SerializeField]
    private ParticleSystem clashRingParticles;


    [SerializeField]
    private SoundEffect clashSound;


    [SerializeField]
    private LayerMask groundLayer;

    private GameplayUI gameplayUI;
    private TimingSlider timingSlider;
    private Camera worldCamera;
    private Camera uiCamera;
    private Coroutine clashParticlesCoroutine;

    private LatencySettings LatencySettings => rhythmContext.LatencySettings;
    private TimeContext TimeContext => rhythmContext.TimeContext;

    private RythmContext rhythmContext;
    private Action<ClashReleaseData> endClash;
    private SoundEffect.PlayData clashSoundData;


    private void Awake()
    {
        gameplayUI = FindObjectOfType<GameplayUI>();
        worldCamera = Camera.main;
        // First throws if no camera carries the "UICamera" tag.
        uiCamera = Camera.allCameras.First(x => x.CompareTag("UICamera"));
    }


    public void Initiate(IClashable attacker, IClashable defender, Action<ClashResult> onClashFinished, RythmContext rhythmContext, Config config)
    {
        this.rhythmContext = rhythmContext;
        OnClashStartedEffects(attacker, defender);

        // Declared before the local function so it can capture them; they are assigned below,
        // before the callback is handed out.
        CharacterMovementNew attackerPhysicsMovement = null;
        CharacterMovementNew defenderPhysicsMovement = null;

        // Shared by every holder of HandleEndClash, so two participants and EndClash can all call
        // it but only the first call acts.
        bool alreadyReleased = false;
        void HandleEndClash(ClashReleaseData releaseData)
        {
            if (alreadyReleased)
            {
                return;
            }

            alreadyReleased = true;

            attackerPhysicsMovement.enabled = true;
            defenderPhysicsMovement.enabled = true;

            attacker.ReleaseClash(releaseData.OnBeat);
            defender.ReleaseClash(releaseData.OnBeat);

            OnClashFinishedEffects(releaseData.OnBeat);
            onClashFinished?.Invoke(new ClashResult(releaseData.OnBeat, releaseData.Interrupted));

            Despawn();
        }

        var attackerRb = attacker.GameObject.GetComponent<Rigidbody>();
        var defenderRb = defender.GameObject.GetComponent<Rigidbody>();

        var clashVector = defenderRb.position - attackerRb.position;
        var currentDistance = clashVector.OnlyXZ().magnitude;
        var clashDirection = clashVector.OnlyXZ().normalized;

        var midPoint = (defenderRb.position + attackerRb.position) / 2f;

        attackerPhysicsMovement = attacker.GameObject.GetComponentInChildren<CharacterMovementNew>();
        var attackerInstantDash = attacker.GameObject.GetComponentInChildren<InstantDash>();
        var attackerMovement = attacker.GameObject.GetComponentInChildren<CharacterMovement>();

        defenderPhysicsMovement = defender.GameObject.GetComponentInChildren<CharacterMovementNew>();
        var defenderInstantDash = defender.GameObject.GetComponentInChildren<InstantDash>();
        var defenderMovement = defender.GameObject.GetComponentInChildren<CharacterMovement>();

        // Obstacles between the two are destroyed before either dashes through that space.
        DestructibleObstaclesUtils.DestroyObstaclesBetweenPoints(attackerRb.position, defenderRb.position, groundLayer, 0.5f, true);

        // Example: ClashGap 1.25 and current distance 0.75 give a difference of 0.5. The attacker
        // dashes 0.25 away from the defender and the defender 0.25 the other way, which restores
        // the gap. If they are already farther apart, the difference is 0 and both dash to where
        // they stand.
        var requiredDistance = config.ClashGap;
        var distanceDiff = Mathf.Max(requiredDistance - currentDistance, 0);
        var clashOffset = -clashDirection * distanceDiff;

        attackerMovement.FaceDirection(clashDirection.TopDown3DTo2D().normalized, true);
        attackerPhysicsMovement.Stop();
        attackerInstantDash.DashTo(attackerRb.position + clashOffset / 2, null);
        // Disabled after Stop and the dash; HandleEndClash turns it back on.
        attackerPhysicsMovement.enabled = false;

        defenderMovement.FaceDirection(-clashDirection.TopDown3DTo2D().normalized, true);
        defenderPhysicsMovement.Stop();
        defenderInstantDash.DashTo(defenderRb.position - clashOffset / 2, null);
        defenderPhysicsMovement.enabled = false;

        attacker.InitiateClash(this, true, HandleEndClash);
        defender.InitiateClash(this, false, HandleEndClash);

        if (config.ShowSlider)
        {
            StartCoroutine(SliderCoro(attacker, defender, rhythmContext, midPoint));
        }

        // Kept so EndClash can end the clash through the same guarded path.
        this.endClash = HandleEndClash;
    }

    public void EndClash(ClashReleaseData releaseData)
    {
        endClash?.Invoke(releaseData);
        endClash = null;
    }

    private void Despawn()
    {
        if (timingSlider != null)
        {
            Destroy(timingSlider.gameObject);
        }

        // Delayed by 3 seconds, so this object and its particle systems remain for that time after
        // the clash ends.
        Destroy(gameObject, 3f);
    }

    private void OnClashStartedEffects(IClashable attacker, IClashable defender)
    {
        clashSparksParticles.GetComponent<CustomUpdateParticles>().Play();
        clashParticlesCoroutine = StartCoroutine(ClashParticlesPositionCoro(attacker, defender));

        clashRingParticles.transform.position = GetSwordsContactPosition(attacker, defender);
        clashRingParticles.GetComponent<CustomUpdateParticles>().Play();

        clashSoundData = clashSound.Play();
    }

    private void OnClashFinishedEffects(bool success)
    {
        clashSparksParticles.Stop();

        // Stops the sparks from following the fighters; the ring particles are not stopped here.
        StopCoroutine(clashParticlesCoroutine);

        if (clashSoundData != null)
        {
            clashSoundData.Stop();
        }
    }

    /// <summary>
    /// Loops until Despawn destroys the slider, which makes the Unity null check fail. Example with
    /// zero offset: last target 10.0, next target 10.5 and 0.1 allowed after gives a range of
    /// 10.0–10.6, so time 10.3 shows progress 0.5 and the target at about 0.83. InverseLerp clamps
    /// both to 0–1.
    /// </summary>
    private IEnumerator SliderCoro(IClashable attacker, IClashable defender, RythmContext rhythmContext, Vector3 clashPoint)
    {
        timingSlider = gameplayUI.SpawnTimingSlider();
        timingSlider.Configure(showFill: true);
        timingSlider.PlayShowAnim();

        var timedEventsQueue = rhythmContext.TimedEventsQueue;

        while (timingSlider != null)
        {
            // Projects a point 2.5 units above the fixed clash midpoint through the world camera's
            // viewport into UI camera screen space.
            Vector3 screenPos = uiCamera.ViewportToScreenPoint(worldCamera.WorldToViewportPoint(clashPoint + Vector3.up * 2.5f));
            timingSlider.SetPositionAndLength(screenPos, 100f);

            float iterationStart = (float)timedEventsQueue.LastRemovedEvent.TimeRange.TargetTime;
            float iterationEnd = (float)timedEventsQueue.NextEvent.TimeRange.TargetTime + timedEventsQueue.NextEvent.TimeRange.AllowedTimeAfter;
            float targetPoint = (float)timedEventsQueue.NextEvent.TimeRange.TargetTime;

            iterationStart += LatencySettings.VisualOffsetRelativeToTimedEvents;
            iterationEnd += LatencySettings.VisualOffsetRelativeToTimedEvents;
            targetPoint += LatencySettings.VisualOffsetRelativeToTimedEvents;

            timingSlider.SetProgress(Mathf.InverseLerp(
                iterationStart,
                iterationEnd,
                TimeContext.PreciseTime
            ));

            timingSlider.SetTargetPosition(Mathf.InverseLerp(
                iterationStart,
                iterationEnd,
                targetPoint
            ));

            yield return null;
        }
    }

    private IEnumerator ClashParticlesPositionCoro(IClashable attacker, IClashable defender)
    {
        while (true)
        {
            Vector3 contactPosition = GetSwordsContactPosition(attacker, defender);

            clashSparksParticles.transform.position = contactPosition;
            clashRingParticles.transform.position = contactPosition;

            // Yielding any non-special value waits one frame, like yield return null.
            yield return true;
        }
    }

    private Vector3 GetSwordsContactPosition(IClashable attacker, IClashable defender)
    {
        // The midpoint of the two rigidbodies, raised 1.6 units.
        return (attacker.GameObject.GetComponent<Rigidbody>().position + defender.GameObject.GetComponent<Rigidbody>().position) / 2 + Vector3.up * 1.6f;
    }


    public class ClashResult
    {
        public bool ReleasedOnBeat { get; }
        public bool Interrupted { get; }

        public ClashResult(bool releasedOnBeat, bool interrupted)
        {
            ReleasedOnBeat = releasedOnBeat;
            Interrupted = interrupted;
        }
    }

    public class Config
    {
        public float AttackerPositionBias { get; set; } = 0.75f;
        public float ClashGap { get; set; } = 1.25f;
        public bool ShowSlider { get; set; } = true;
    }
}
