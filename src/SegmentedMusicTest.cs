/*
 * Drives a segmented song player from inspector buttons for manual testing in play mode. Start
 * waits two frames and half a second, starts the test song, then adds a queue consumer fed by the
 * rhythm context and registers an action that shows the flash circle for 0.05 s on each consumed
 * event. Pause, unpause and pitch changes are stamped with the current smoothed DSP time, and the
 * intensity buttons switch the player's music mode.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using NaughtyAttributes;
using MibeNo;

public class SegmentedMusicTest : MonoBehaviour
{
    [SerializeField]
    private RythmContext rhythmContext;
    [SerializeField]
    private FadeableSegmentedSongPlayer songPlayer;
    [SerializeField]
    private AudioSource audioSourceTemplate;
    [SerializeField]
    private SegmentedSong testSong;

    [SerializeField]
    private GameObject flashCircle;

    private IEnumerator Start()
    {
        yield return null;
        yield return null;
        yield return new WaitForSeconds(.5f);
        songPlayer.StartSong(testSong, null, null);
        // The consumer is created at runtime and initialised with the context's queue, time and
        // latency settings before any action is registered.
        var timedEventsQueueConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        timedEventsQueueConsumer.Init(rhythmContext.TimedEventsQueue, rhythmContext.TimeContext, rhythmContext.LatencySettings);
        timedEventsQueueConsumer.RegisterEventAction(_ =>
                                                     {
                                                         flashCircle.gameObject.SetActive(true);
                                                         DOVirtual.DelayedCall(.05f,
                                                                               () => { flashCircle.gameObject.SetActive(false); });
                                                     });
    }

    [Button(null, EButtonEnableMode.Playmode)]
    public void Pause()
    {
        songPlayer.Pause(SmoothDSP.CalculateCurrentDSPTime());
    }
    [Button(null, EButtonEnableMode.Playmode)]
    public void Unpause()
    {
        songPlayer.Unpause(SmoothDSP.CalculateCurrentDSPTime());
    }
    
    [Button(null, EButtonEnableMode.Playmode)]
    public void PitchOut()
    {
        songPlayer.PitchOut(SmoothDSP.CalculateCurrentDSPTime());
    }
    
    [Button(null, EButtonEnableMode.Playmode)]
    public void ResetPitch()
    {
        songPlayer.ResetPitch(SmoothDSP.CalculateCurrentDSPTime());
    }

    [Button(null, EButtonEnableMode.Playmode)]
    public void ScheduleOutro()
    {
        // Passes the DSP time of the beat after the next one: with next beat 8 the outro targets
        // beat 9.
        songPlayer.ScheduleOutro(rhythmContext.BeatSystem.GetBeatDSPTime(rhythmContext.BeatSystem.GetNextBeat() + 1));
    }
    
    [Button(null, EButtonEnableMode.Playmode)]
    public void Stop()
    {
        songPlayer.Stop();
    }

    [Button(null, EButtonEnableMode.Playmode)]
    public void Restart()
    {
        // Calls StartSong again without stopping first.
        songPlayer.StartSong(testSong, null, null);
    }

    [Button(null, EButtonEnableMode.Playmode)]
    public void SetLowIntensity()
    {
        // The low, medium and high buttons map to the Idle, LightCombat and IntensiveCombat modes.
        songPlayer.SetMusicMode(MusicMode.Idle);
    }

    [Button(null, EButtonEnableMode.Playmode)]
    public void SetMediumIntensity()
    {
        songPlayer.SetMusicMode(MusicMode.LightCombat);
    }

    [Button(null, EButtonEnableMode.Playmode)]
    public void SetHighIntensity()
    {
        songPlayer.SetMusicMode(MusicMode.IntensiveCombat);
    }
}
