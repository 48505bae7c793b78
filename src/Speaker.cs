/*
 * Pulses the object's scale and fires its particle bursts on selected beats. The scale jumps to
 * scaleMultiplier times the rest scale and tweens back over one beat. beatSpacing and beatOffset
 * choose the beats.
 */
using DG.Tweening;
using UnityEngine;

public class Speaker : BeatBasedFX
{
    [SerializeField] private ParticleSystem[] particleSystems;

    [SerializeField] private float scaleMultiplier = 1.25f;

    [Header("Timing")]
    [SerializeField] private int beatSpacing = 1;

    [SerializeField, HideInInspector] private Vector3 originalScale;
    /// <summary>
    /// Both fields are serialized, so a clone made with Instantiate inherits them and keeps the
    /// first object's rest scale instead of capturing one mid-pulse.
    /// </summary>
    [SerializeField, HideInInspector] private bool initialized;

    [SerializeField] private int beatOffset;

    private int beat;

    private TweenTracker tweenTracker = new();

    private void Awake()
    {
        if (!initialized)
        {
            initialized = true;
            originalScale = transform.localScale;
        }

        foreach (ParticleSystem particleSystem in particleSystems)
        {
            var mainModule = particleSystem.main;
            // With looping off, each Play call produces a single burst.
            mainModule.loop = false;
        }
    }

    private void OnValidate()
    {
        // Keeps the modulo below valid, with a spacing of at least 1 and an offset that is not
        // negative.
        beatSpacing = Mathf.Max(1, beatSpacing);
        beatOffset = Mathf.Max(0, beatOffset);
    }

    protected override void OnBeatAction()
    {
        // With spacing 2 and offset 1, beat 0 gives 1 % 2 and is skipped, while beats 1, 3, 5
        // fire.
        if ((beat + beatOffset) % beatSpacing == 0)
        {
            // Ends any running pulse tween first so two tweens never fight over the scale.
            tweenTracker.KillTrackedTweens(false);

            transform.localScale = originalScale * scaleMultiplier;

            Tween tween = transform.DOScale(originalScale, BeatSystem.SecondsPerBeat);

            tweenTracker.Register(tween);

            foreach (ParticleSystem ps in particleSystems)
            {
                ps.Play(true);
            }
        }

        beat++;
    }

    protected override void OnStartAction()
    {
    }

    protected override void OnDestroyAction()
    {
        tweenTracker.KillTrackedTweens(false);
    }
}
