/*
 * Schedules a metronome click on the audio DSP clock for each upcoming beat while active. Every
 * frame it asks BeatSystem for the next beat, and it plays the sound once per new beat index,
 * timed to that beat's DSP time. Deactivate stops the most recently scheduled play.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MusicBackingMetronome : MonoBehaviour
{
    [SerializeField]
    private BeatSystem beatSystem;

    [SerializeField]
    private MibeNo.Audio.SoundEffect metronomeSound;

    [SerializeField]
    private AudioMixerGroup mixerGroup;

    private int lastScheduledBeat = -1;
    private MibeNo.Audio.SoundEffect.PlayData scheduledSoundData = null;
    private bool active = false;

    void Update()
    {
        if (active)
        {
            int nextBeat = beatSystem.GetNextBeat();

            if (nextBeat != lastScheduledBeat)
            {
                // The click is scheduled ahead of time at the beat's exact DSP time, not played
                // when the frame happens to reach the beat.
                scheduledSoundData = metronomeSound.Play(1, 1, 0, null, beatSystem.GetBeatDSPTime(nextBeat));
                lastScheduledBeat = nextBeat;
            }
        }
    }

    public void Activate()
    {
        if (active)
            return;

        active = true;

        // Resetting to -1 makes the next Update schedule the upcoming beat right away.
        lastScheduledBeat = -1;
        scheduledSoundData = null;
    }

    public void Deactivate()
    {
        if (!active)
            return;

        active = false;

        if (scheduledSoundData != null)
        {
            // Only the last scheduled play is kept, so only that one can be stopped.
            scheduledSoundData.Stop();
        }
    }

    private float NormalizedVolumeToDecibels(float volume)
    {
        // A linear volume of 1 gives t = 1 (0 dB), 0.1 gives 0.5 (-40 dB), and 0.01 gives 0 (-80
        // dB).
        float t = Mathf.Log(volume, 100) + 1; //Normalize to 0 to 1.

        return Mathf.LerpUnclamped(-80f, 0f, t);
    }

    private float DecibelsToNormalizedVolume(float decibels)
    {
        float t = (decibels - -80f) / (0f - -80f);

        if (Mathf.Approximately(t, 0))
        {
            return 0;
        }
        else
        {
            // The inverse of the mapping above: -40 dB gives 100^-0.5 = 0.1, and -80 dB is
            // returned as exactly 0.
            return Mathf.Pow(100f, t - 1);
        }
    }
}
