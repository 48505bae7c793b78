/*
 * Plays a passing train's noise and crossing chime and shapes their volume against the beat. Start
 * grabs the rhythm context and a scheduler on this object. OnSpawnAudio starts both sounds, keeps
 * their play data, and runs a coroutine that sets the noise volume each frame from the time since
 * spawn. The noise is silent at first, rises over the third beat and stays full through the
 * fourth; then both sounds fade over a beat and a half and are stopped. OnDestroy stops whichever
 * sources still exist, so nothing keeps playing after the train is removed.
 */
using System.Collections;
using MibeNo.Audio;
using Unity.VisualScripting;
using UnityEngine;

public class LaneHazardTrainTrainBehaviour : LaneHazardVehicleBehaviourBase
{
    [SerializeField] private SoundEffect trainNoiseSound;
    [SerializeField] private SoundEffect crossingChimeSound;

    private RythmContext rhythmContext;
    private SoundEffect.PlayData trainNoiseSoundData;
    private SoundEffect.PlayData crossingChimeSoundData;
    private SoundEffectsScheduler soundEffectsScheduler;

    private void Start()
    {
        rhythmContext = GameManager.Instance.RhythmContext;
        soundEffectsScheduler = gameObject.GetOrAddComponent<SoundEffectsScheduler>();
        soundEffectsScheduler.Init(rhythmContext.TimeContext);
    }

    private void OnDestroy()
    {
        if(trainNoiseSoundData != null && trainNoiseSoundData.AudioSource != null)
            trainNoiseSoundData.AudioSource.Stop();
        
        if(crossingChimeSoundData != null && crossingChimeSoundData.AudioSource != null)
            crossingChimeSoundData.AudioSource.Stop();
    }

    public override void OnSpawnAudio()
    {
        trainNoiseSoundData = soundEffectsScheduler.Play(trainNoiseSound);
        // The third argument is 0.282 divided by half a beat, so it grows with tempo: at 0.5 s per
        // beat it is 0.282 / 0.25 = 1.128.
        crossingChimeSoundData = soundEffectsScheduler.Play(crossingChimeSound, 1, 0.282f/ (rhythmContext.BeatSystem.SecondsPerBeat / 2f));
        StartCoroutine(AudioControlCoro());
    }

    private IEnumerator AudioControlCoro()
    {
        AudioSource trainNoiseAudioSource = trainNoiseSoundData.AudioSource;
        // Starts silent; the loop below brings the volume up.
        trainNoiseAudioSource.volume = 0;

        // Uses scaled game time, so a change to Time.timeScale also changes the speed of the
        // volume curve.
        float startTime = Time.time;
        float beatDuration = rhythmContext.BeatSystem.SecondsPerBeat;

        // The loop ends if the source is destroyed, since Unity's null check is true for destroyed
        // objects.
        while (trainNoiseAudioSource != null)
        {
            float timeSinceSpawnAudio = Time.time - startTime;
            if (timeSinceSpawnAudio < beatDuration * 3)
            {
                // Before two beats the Lerp factor is negative and clamps to 0, so the noise stays
                // silent; it then rises linearly, e.g. at 2.5 beats the volume is 0.5.
                trainNoiseAudioSource.volume = Mathf.Lerp(0, 1, (timeSinceSpawnAudio - 2 * beatDuration) / (beatDuration * 1f));
            }
            else if (timeSinceSpawnAudio < beatDuration * 4)
            {
                trainNoiseAudioSource.volume = 1;
            }
            else if (timeSinceSpawnAudio < beatDuration * 5.5)
            {
                // From four to 5.5 beats both sounds fade together, e.g. at 4.75 beats the volume
                // is 0.5.
                trainNoiseAudioSource.volume = Mathf.Lerp(1, 0, (timeSinceSpawnAudio - 4 * beatDuration) / (beatDuration * 1.5f));
                
                // The chime source is checked on its own because it can be gone while the noise is
                // still playing.
                if(crossingChimeSoundData.AudioSource != null)
                    crossingChimeSoundData.AudioSource.volume = Mathf.Lerp(1, 0, (timeSinceSpawnAudio - 4 * beatDuration) / (beatDuration * 1.5f));
            }
            else
            {
                trainNoiseAudioSource.Stop();

                if (crossingChimeSoundData.AudioSource != null)
                    crossingChimeSoundData.AudioSource.Stop();

                yield break;
            }

            yield return null;
        }
    }
}
