/*
 * Plays the outcome of a successful parry: particles, a beat-scheduled sound, a camera shake away
 * from the attacker, a gamepad pulse and a parry animation. It then keeps InProgress and
 * CanInterrupt true for the animation's length through a delayed tween. The tween is registered
 * with a TweenTracker, which is updated whenever TimeContext's pause state changes. The block
 * sound stays registered with the beat sound scheduler while the component is enabled.
 */
using MibeNo.Audio;
using DG.Tweening;
using UnityEngine;
using Utility.Events;
using MibeNo.Utility;

public class ParrySuccess : MonoBehaviour
{
    public bool InProgress { get; private set; }
    public bool CanInterrupt { get; private set; }

    private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();
    private TimeContext TimeContext => timeContextProvider.Result.GetValue();

    [SerializeField]
    private GameObject user;
    [SerializeField]
    private ValueProvider<RythmContext> rhythmContextProvider;
    [SerializeField]
    private ValueProvider<TimeContext> timeContextProvider;
    [SerializeField]
    private CharacterAnimations characterAnimations;
    [SerializeField]
    private ParticleSystem blockParticles;
    [SerializeField]
    private SoundEffect blockSoundEffect;
    [SerializeField]
    private SoundEffect parryDoubleSoundEffect;
    [SerializeField]
    private Vector2Event cameraBlockShakeEvent;
    [SerializeField]
    private float cameraShakePower = 0.2f;
    [SerializeField]
    private GamepadVibrationsController.PulseInfo pulseInfo;

    private Tween progressTween;
    private TweenTracker tweenTracker = new();

    private void Start()
    {
        TimeContext.OnPauseChanged += TimeContext_OnPauseChanged;
        // Also registered here because OnEnable runs before Start, and there the rhythm context
        // may still be null, which its check allows for.
        RhythmContext.BeatSoundsScheduler.RegisterSound(blockSoundEffect, this);
    }

    private void OnEnable()
    {
        if (rhythmContextProvider.Result.GetValue() != null)
        {
            RhythmContext.BeatSoundsScheduler.RegisterSound(blockSoundEffect, this);
        }
    }

    private void OnDisable()
    {
        RhythmContext.BeatSoundsScheduler.UnregisterSound(blockSoundEffect, this);
    }

    private void OnDestroy()
    {
        TimeContext.OnPauseChanged -= TimeContext_OnPauseChanged;
        RhythmContext.BeatSoundsScheduler.UnregisterSound(blockSoundEffect, this);
    }

    private void TimeContext_OnPauseChanged(bool obj)
    {
        TimeContextUtils.UpdateTweenTracker(TimeContext, tweenTracker);
    }

    public void Perform(Vector3 attackPosition, TimedEvent timedEvent, TimedEvent endTimedEvent = null, bool lightParry = false)
    {
        // The duration runs to the end event's target time when one is given, otherwise to the
        // beat after the closest one. For example, a target time of 12.4 at a precise time of 12.0
        // gives 0.4 seconds.
        float progressTime = endTimedEvent != null ? (float)(endTimedEvent.TimeRange.TargetTime - TimeContext.PreciseTime) : RhythmContext.BeatSystem.GetTimeToBeat(RhythmContext.BeatSystem.GetClosestBeat() + 1);

        ShowFX(timedEvent, lightParry);
        characterAnimations.ParrySuccess.PlayWithDuration(progressTime);

        Vector3 attackDirection = (attackPosition - transform.position).normalized;
        // The top-down attack direction is rotated 45 degrees about Z and then negated below, so
        // the camera shakes diagonally away from the attacker.
        Vector3 shakeDirection = Quaternion.AngleAxis(45, new Vector3(0, 0, 1)) * SpaceUtils.TopDown3DTo2D(attackDirection).normalized;
        cameraBlockShakeEvent.RaiseEvent(-shakeDirection * cameraShakePower);

        Singleton<GamepadVibrationsController>.GetInstance().Pulse(pulseInfo);

        // Killing an active tween first makes a repeated parry restart the window, instead of
        // letting the earlier tween clear the flags early.
        if (progressTween.IsActive()) progressTween.Kill();
        InProgress = CanInterrupt = true;
        progressTween = DOVirtual.DelayedCall(progressTime, () => { }).OnComplete(() =>
        {
            InProgress = false;
            CanInterrupt = false;
        });
        tweenTracker.Register(progressTween);
    }

    public void ShowFX(TimedEvent timedEvent, bool lightParry = false)
    {
        blockParticles.GetComponent<CustomUpdateParticles>().Play();
        var clip = lightParry ? parryDoubleSoundEffect : blockSoundEffect;
        GameManager.Instance.RhythmContext.BeatSoundsScheduler.PlaySound(timedEvent, clip, this);
    }

    public void Cancel()
    {
        if (progressTween.IsActive())
        {
            progressTween.Kill();
        }
        InProgress = CanInterrupt = false;
    }
}
