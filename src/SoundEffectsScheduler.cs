/*
 * Tracks every sound started through it so they can be paused and resumed together when the
 * TimeContext pause state changes, and stopped when this object is destroyed. Init must supply the
 * TimeContext before Start runs, because Start subscribes to it.
 */
using System.Collections.Generic;
using MibeNo.Audio;
using UnityEngine;
using UnityEngine.Audio;

public class SoundEffectsScheduler : MonoBehaviour
{
    private TimeContext timeContext;

    /// <summary>
    /// Sounds still playing; each entry removes itself through its OnFinished handler.
    /// </summary>
    private List<SoundEffect.PlayData> scheduledSounds = new();

    private void Start()
    {
        timeContext.OnPauseChanged += OnPauseChanged;
    }

    private void OnDestroy()
    {
        timeContext.OnPauseChanged -= OnPauseChanged;

        foreach (SoundEffect.PlayData playData in scheduledSounds)
        {
            playData.Stop();
        }
    }

    public void Init(TimeContext timeContext)
    {
        this.timeContext = timeContext;
    }

    public SoundEffect.PlayData Play(SoundEffect soundEffect, float volumeScale, float pitchScale = 1, int priority = 128, AudioMixerGroup audioMixerGroup = null, double scheduledTime = 0)
    {
        // The scheduledTime is passed straight to SoundEffect.Play; 0 is the default.
        var playData = soundEffect.Play(volumeScale, pitchScale, priority, audioMixerGroup, scheduledTime);

        scheduledSounds.Add(playData);
        // The closure captures this playData, so only its own entry is removed.
        playData.OnFinished += () => scheduledSounds.Remove(playData);

        return playData;
    }

    public SoundEffect.PlayData Play(SoundEffect soundEffect)
    {
        // Shorthand with full volume, normal pitch, priority 128, no mixer group and no scheduled
        // time.
        return Play(soundEffect, 1, 1, 128, null, 0);
    }

    private void OnPauseChanged(bool paused)
    {
        if (paused)
        {
            PauseScheduledSounds();
        }
        else
        {
            UnpauseScheduledSounds();
        }
    }

    private void PauseScheduledSounds()
    {
        foreach (SoundEffect.PlayData playData in scheduledSounds)
        {
            playData.Pause();
        }
    }

    private void UnpauseScheduledSounds()
    {
        foreach (SoundEffect.PlayData playData in scheduledSounds)
        {
            playData.Unpause();
        }
    }
}
