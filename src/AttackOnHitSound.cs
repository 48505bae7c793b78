/*
 * Plays a sound when an attack hits at least one target. It plays right away or, when
 * scheduleOnBeat is set, through the rhythm context's beat sound scheduler for the given timed
 * event. scheduleOnBeat decides which of the two OnHitResult overloads acts. Registration with the
 * scheduler happens in Start and OnEnable, and unregistration in OnDisable and OnDestroy.
 */
using System.Collections.Generic;
using MibeNo.Audio;
using UnityEngine;

public class AttackOnHitSound : MonoBehaviour, IAttackHitResult, IRhythmAttackHitResult
{
    [SerializeField]
    private SoundEffect soundEffect;

    [SerializeField]
    private bool scheduleOnBeat;

    [SerializeField]
    private ValueProvider<RythmContext> rhythmContextProvider;
    
    private RythmContext RhythmContext => rhythmContextProvider.Result.GetValue();

    private void Start()
    {
        if (scheduleOnBeat)
        {
            // Start registers for the first enable, when OnEnable may have found no rhythm context
            // yet.
            RhythmContext.BeatSoundsScheduler.RegisterSound(soundEffect, this);
        }
    }

    private void OnEnable()
    {
        if (scheduleOnBeat && rhythmContextProvider.Result != null && RhythmContext != null)
        {
            RhythmContext.BeatSoundsScheduler.RegisterSound(soundEffect, this);
        }
    }

    private void OnDisable()
    {
        // Unregistering is not gated on scheduleOnBeat, so it runs for every instance whose
        // context is reachable.
        if (rhythmContextProvider.Result != null && RhythmContext != null)
        {
            RhythmContext.BeatSoundsScheduler.UnregisterSound(soundEffect, this);
        }
    }

    private void OnDestroy()
    {
        if (rhythmContextProvider.Result != null && RhythmContext != null)
        {
            RhythmContext.BeatSoundsScheduler.UnregisterSound(soundEffect, this);
        }
    }

    public void OnHitResult(IReadOnlyList<TargetHit> hitTargets, bool useHitFX)
    {
        if (scheduleOnBeat)
        {
            return;
        }

        if (hitTargets.Count > 0)
        {
            soundEffect.Play();
        }
    }

    public void OnHitResult(IReadOnlyList<TargetHit> hitTargets, TimedEvent timedEvent)
    {
        if (!scheduleOnBeat)
        {
            return;
        }

        // An empty hit list schedules nothing.
        if (hitTargets.Count > 0)
        {
            RhythmContext.BeatSoundsScheduler.PlaySound(timedEvent, soundEffect, this);
        }
    }
}
