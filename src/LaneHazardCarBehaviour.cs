/*
 * Plays the audio of a car crossing a hazard lane, timed against the rhythm clock. Start fetches
 * the game's rhythm context and reuses or adds a sound scheduler initialised with its time
 * context. OnSpawnAudio then schedules a pass-by sound and one of two three-horn patterns picked
 * at random, all offset from the current DSP frame start. Start must have run before OnSpawnAudio,
 * since both fields it uses are set there.
 */
using MibeNo.Audio;
using Unity.VisualScripting;
using UnityEngine;

public class LaneHazardCarBehaviour : LaneHazardVehicleBehaviourBase
{
    [SerializeField] private SoundEffect carPassBySound;
    [SerializeField] private SoundEffect carHornShortSound;
    [SerializeField] private SoundEffect carHornMediumSound;
    
    private RythmContext rhythmContext;
    private SoundEffectsScheduler soundEffectsScheduler;

    private void Start()
    {
        rhythmContext = GameManager.Instance.RhythmContext;
        // Reuses a scheduler already on this object, if any, instead of adding a second.
        soundEffectsScheduler = gameObject.GetOrAddComponent<SoundEffectsScheduler>();
        soundEffectsScheduler.Init(rhythmContext.TimeContext);
    }

    public override void OnSpawnAudio()
    {
        PlayHornSequence(rhythmContext);
    }

    private void PlayHornSequence(RythmContext rhythmContext)
    {
        //Playing car pass by sound, timed so the car reaches the lane after 4 beats.
        float dopplerPitch = Random.Range(0.90f, 1.10f);
        float carSpeed = Random.Range(0.95f, 1.20f);
        // Lead time is 1.45 s at speed 1 and shrinks for faster draws, e.g. speed 1.2 gives about
        // 1.21 s.
        float timeToReach = 1.45f / carSpeed;
        // Start is four beats from now minus the lead time, e.g. at 0.5 s per beat: 2.0 − 1.21 ≈
        // 0.79 s after the frame start.
        double curSoundEffectStart = SmoothDSP.ValueOnFrameStart + rhythmContext.BeatSystem.SecondsPerBeat * 4 - timeToReach;
        soundEffectsScheduler.Play(carPassBySound, 1, pitchScale: 1, scheduledTime: curSoundEffectStart);
        
        //Playing horns.
        if (Random.value > 0.5f)
        {
            //Playing two short horns and then one medium horn.   
            soundEffectsScheduler.Play(carHornShortSound, 0.7f);
            // The later horns land half a beat and one beat after the frame start, with volume
            // rising 0.7, 0.85, 1.
            soundEffectsScheduler.Play(carHornShortSound, 0.85f, scheduledTime: SmoothDSP.ValueOnFrameStart + rhythmContext.BeatSystem.SecondsPerBeat * 0.5);
            soundEffectsScheduler.Play(carHornMediumSound, 1f, scheduledTime: SmoothDSP.ValueOnFrameStart + rhythmContext.BeatSystem.SecondsPerBeat);
        }
        else
        {
            //Playing a medium horn, then a short horn and another medium horn.
            soundEffectsScheduler.Play(carHornMediumSound, 0.7f);
            // This pattern spreads wider, at 1.5 and 2 beats after the frame start.
            soundEffectsScheduler.Play(carHornShortSound, 0.85f, scheduledTime: SmoothDSP.ValueOnFrameStart + rhythmContext.BeatSystem.SecondsPerBeat * 1.5);
            soundEffectsScheduler.Play(carHornMediumSound, 1f, scheduledTime: SmoothDSP.ValueOnFrameStart + rhythmContext.BeatSystem.SecondsPerBeat * 2f);
        }
    }
}
