/*
 * Keeps registered sound effects scheduled in advance, muted, at the DSP time of the next timed
 * event and its matching half-beat event, so a play request near that event only needs to unmute
 * sources that are already scheduled. PlaySound just queues a request. LateUpdate then resolves
 * each request against the accuracy window, or else schedules a fresh play at the event time, or
 * plays at once when there is no event. When the queue removes an event or is cleared, beat data
 * whose sounds have all finished is dropped, and the registered sounds are scheduled for the new
 * next event.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class BeatSoundsScheduler : MonoBehaviour
{
    /// <summary>
    /// These two values set the window around the event's DSP time in which a request reuses the
    /// muted, already-scheduled sound; a late allowance of zero or less turns advance scheduling
    /// off.
    /// </summary>
    [SerializeField]
    private float allowedTimeTooEarly = 0.1f;
    [SerializeField]
    private float allowedTimeTooLate = 0.05f;
    [SerializeField]
    private RythmContext rhythmContext;

    /// <summary>
    /// For each event, this holds the sounds scheduled ahead and the volumes their sources had
    /// before being muted.
    /// </summary>
    private Dictionary<TimedEvent, BeatData> mapEventToBeatData = new();
    private List<SoundRegisterData> registeredSounds = new();
    /// <summary>
    /// Holds this frame's play requests, which are resolved and cleared in LateUpdate.
    /// </summary>
    private List<(TimedEvent, BeatData, SoundData, MibeNo.Audio.SoundEffect)> soundsToPlayInLateUpdate = new();

    private void Start()
    {
        // Sounds already scheduled for an event are skipped, so sounds registered before Start are
        // not scheduled twice.
        ScheduleSoundsIfRequired(registeredSounds);
        rhythmContext.TimedEventsQueue.OnEventRemoved += OnQueueEventRemoved;
        rhythmContext.TimedEventsQueue.OnClear += OnQueueClear;
    }
    
    private void OnDestroy()
    {
        rhythmContext.TimedEventsQueue.OnEventRemoved -= OnQueueEventRemoved;
        rhythmContext.TimedEventsQueue.OnClear -= OnQueueClear;
    }

    private void LateUpdate()
    {
        var currentDspTime = SmoothDSP.CalculateCurrentDSPTime();
        foreach (var eventData in soundsToPlayInLateUpdate)
        {
            (TimedEvent timedEvent, BeatData beatData, SoundData soundData, MibeNo.Audio.SoundEffect
                soundEffect) = eventData;

            bool scheduledSoundIsWithinAccuracyWindow = false;
            if (soundData != null)
            {
                // Example with the default window: for an event at DSP 10.00, a request at 9.95
                // gives delay -0.05 and unmutes the scheduled sound; a request at 10.06 is too
                // late and takes the separate scheduled play.
                var delay = currentDspTime - timedEvent.DspTime;
                scheduledSoundIsWithinAccuracyWindow =
                    delay >= -allowedTimeTooEarly && delay < allowedTimeTooLate;
            }
            
            if (soundData != null && scheduledSoundIsWithinAccuracyWindow)
            {
                //Play wihout separate scheduling (scheduled play is too early)
                foreach (var audioSource in soundData.PlayData.GetAllAudioSources())
                {
                    // Restores the volume recorded when the source was muted and gives it top
                    // priority.
                    audioSource.volume = beatData.InitialVolumes[audioSource];
                    audioSource.priority = 0;
                }
            }
            else if (timedEvent != null)
            {
                //Schedule play
                soundEffect.PlayScheduled(timedEvent.DspTime);
            }
            else
            {
                //No scheduling needed
                soundEffect.Play();
            }
        }
        
        soundsToPlayInLateUpdate.Clear();
    }

    private void OnQueueEventRemoved(TimedEvent timedEvent)
    {
        OnQueueChanged();
    }

    private void OnQueueClear()
    {
        OnQueueChanged();
    }

    private void OnQueueChanged()
    {
        // The keys are copied to an array because the loop removes entries from the dictionary.
        foreach (var timedEvent in mapEventToBeatData.Keys.ToArray())
        {
            if(mapEventToBeatData.ContainsKey(timedEvent))
            {
                // An event's data is kept while any of its scheduled sounds is still unfinished.
                if (mapEventToBeatData[timedEvent].Sounds.All(x => x.PlayData.Finished))
                {
                    //Remove beat data for finished beats
                    mapEventToBeatData.Remove(timedEvent);
                }
            }
        }
        
        ScheduleSoundsIfRequired(registeredSounds);
    }

    public void RegisterSound(MibeNo.Audio.SoundEffect soundEffect, object soundOwner)
    {
        // Sounds are matched by effect, so the same effect registered by several owners gains
        // owners rather than a second entry.
        var soundToSchedule = registeredSounds.Find(x => x.SoundEffect == soundEffect);
        if (soundToSchedule != null)
        {
            soundToSchedule.SoundOwners.Add(soundOwner);
            return;
        }

        soundToSchedule = new SoundRegisterData(soundEffect);
        soundToSchedule.SoundOwners.Add(soundOwner);
        registeredSounds.Add(soundToSchedule);
        
        // Only the new sound is scheduled, and only for the current next event.
        ScheduleSoundsIfRequired(new[] { soundToSchedule });
    }

    public void UnregisterSound(MibeNo.Audio.SoundEffect soundEffect, object soundOwner)
    {
        var soundToSchedule = registeredSounds.Find(x => x.SoundEffect == soundEffect);
        if(soundToSchedule != null)
        {
            soundToSchedule.SoundOwners.Remove(soundOwner);
            if (soundToSchedule.SoundOwners.Count == 0)
            {
                // Sounds already scheduled for an event stay in its beat data; removing the entry
                // only stops later scheduling.
                registeredSounds.Remove(soundToSchedule);
            }
        }
    }

    public void PlaySound(TimedEvent timedEvent, MibeNo.Audio.SoundEffect soundEffect, object soundOwner)
    {
        // A null event, or one without beat data, gives null beat and sound data, which sends
        // LateUpdate to the schedule or plain-play branch.
        var beatData = timedEvent == null ? null :  mapEventToBeatData.ContainsKey(timedEvent) ? mapEventToBeatData[timedEvent] : null;
        var scheduledSound = beatData == null ? null : beatData.Sounds.FirstOrDefault(x => x.SoundEffect == soundEffect);
        soundsToPlayInLateUpdate.Add((timedEvent, beatData, scheduledSound, soundEffect));
    }
    
    private void ScheduleSoundsIfRequired(IEnumerable<SoundRegisterData> soundEffectsToSchedule)
    {
        if (allowedTimeTooLate > 0f)
        {
            ScheduleSounds(soundEffectsToSchedule);
        }
    }

    private void ScheduleSounds(IEnumerable<SoundRegisterData> soundEffectsToSchedule)
    {
        var nextEvent = rhythmContext.TimedEventsQueue.NextEvent;
        if (nextEvent != null)
        {
            ScheduleSoundsForEvent(nextEvent, soundEffectsToSchedule);
            
            // The half-beat event is matched to the next full event by beat number.
            var nextHalfEvent = rhythmContext.HalfBeatTimedEventsQueue.TimedEvents.FirstOrDefault(x => x.Beat == nextEvent.Beat);
            if (nextHalfEvent != null)
            {
                ScheduleSoundsForEvent(nextHalfEvent, soundEffectsToSchedule);
            }
        }
    }
    
    private void ScheduleSoundsForEvent(TimedEvent timedEvent, IEnumerable<SoundRegisterData> soundEffectsToSchedule)
    {
        if (!mapEventToBeatData.ContainsKey(timedEvent))
        {
            mapEventToBeatData[timedEvent] = new BeatData();
        }
        var beatData = mapEventToBeatData[timedEvent];
        
        foreach (var soundToSchedule in soundEffectsToSchedule)
        {
            if (!beatData.Sounds.Exists(x => x.SoundEffect == soundToSchedule.SoundEffect))
            {
                var playData = soundToSchedule.SoundEffect.PlayScheduled(timedEvent.DspTime);
                //Prevent spatial desync when both sound effect and scheduled sounds are playing
                foreach (var audioSource in playData.GetAllAudioSources())
                {
                    beatData.InitialVolumes[audioSource] = audioSource.volume;
                    // Volume 0 and a near-lowest priority keep the scheduled copy silent, and
                    // first to lose its voice, until LateUpdate restores it.
                    audioSource.volume = 0;
                    audioSource.priority = 255;
                }
                
                beatData.Sounds.Add(new SoundData(soundToSchedule.SoundEffect, playData, soundToSchedule.SoundOwners));
            }
        }
    }
    
    private class SoundRegisterData
    {
        public MibeNo.Audio.SoundEffect SoundEffect { get; }
        public HashSet<object> SoundOwners { get; } = new();
        
        public SoundRegisterData(MibeNo.Audio.SoundEffect soundEffect)
        {
            SoundEffect = soundEffect;
        }
    }
    private class BeatData
    {
        public List<SoundData> Sounds { get; } = new();
        public Dictionary<AudioSource, float> InitialVolumes { get; } = new();

    }
    
    private class SoundData
    {
        public MibeNo.Audio.SoundEffect SoundEffect { get; }
        public MibeNo.Audio.SoundEffect.PlayData PlayData { get; }
        
        public IEnumerable<object> SoundOwners { get; }

        public SoundData(MibeNo.Audio.SoundEffect soundEffect, MibeNo.Audio.SoundEffect.PlayData playData, IEnumerable<object> soundOwners)
        {
            SoundEffect = soundEffect;
            PlayData = playData;
            // Owners are copied into an array, so later owner changes don't reach this entry.
            SoundOwners = soundOwners.ToArray();
        }
    }
}
