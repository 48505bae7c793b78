/*
 * Schedules the electric floors found under a target object on the beat. Configure groups floors
 * by Group id and copies their timing. Init adds a sound scheduler and a queue consumer that calls
 * UpdateVisualState on each visual event, and records the start beat. GetStepFromBeat places each
 * floor on each beat in a countdown (negative step) or a damage window. UpdateVisualState drives
 * visuals and sounds, GetHitsResult collects what is hit, and UpdateState toggles nav mesh
 * modifiers. After Deactivate, visual updates show every floor as disabled, and hits and modifiers
 * stop.
 */
using System.Collections.Generic;
using System.Linq;
using MibeNo.Audio;
using Unity.AI.Navigation;
using UnityEngine;

[System.Serializable]
public class ElectricFloorManager : MonoBehaviour
{
	[SerializeField]
    private SoundEffect[] electricExplosionSounds;
	[SerializeField]
	private SoundEffect floorActiveSound;

    [SerializeField]
    private NavMeshSurface navMeshSurface;

    [System.Serializable]
    private class IdToFloorGroupDict : SerializableDictionaryLib.SerializableDictionary<int, FloorGroup> { }
    [System.Serializable]
    private class FloorGroup
    {
        [field: SerializeField]
        public List<FloorData> Floors { get; private set; }

        public FloorGroup(List<FloorData> floors)
        {
            Floors = floors;
        }
    }

    [System.Serializable]
    private class FloorData
    {
        [field: SerializeField]
        public ElectricFloorBase Floor { get; private set; }
        [field: SerializeField]
        public int Offset { get; private set; }
        [field: SerializeField]
        public int Cooldown { get; private set; }
        [field: SerializeField]
        public int Duration { get; private set; }

        public FloorData(ElectricFloorBase floor, int offset, int cooldown, int duration)
        {
            Floor = floor;
            Offset = offset;
            Cooldown = cooldown;
            Duration = duration;
        }
    }

    /// <summary>
    /// Kept on the component but hidden in the inspector. Configure fills it from the floors under
    /// the target.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private IdToFloorGroupDict idToGroupMap = new IdToFloorGroupDict();
    private SoundEffectsScheduler soundEffectsScheduler;
    private SoundEffect.PlayData floorActiveSoundPlayData;
    private bool active;
    private int startingBeat;

    private void OnDestroy()
    {
        StopFloorActiveSound();
    }

    public void Configure(GameObject target)
    {
        foreach (var groupedFloors in target.GetComponentsInChildren<ElectricFloorBase>().GroupBy(x => x.Group))
        {
            // Timing is copied from each floor at this point, so later changes to a floor's fields
            // do not affect its schedule.
            idToGroupMap.Add(groupedFloors.Key, new FloorGroup(groupedFloors.Select(x => new FloorData(x, x.Offset, x.Cooldown, x.Duration)).ToList()));
        }
    }

    public void SetNavMeshSurface(NavMeshSurface navMeshSurface)
    {
        this.navMeshSurface = navMeshSurface;
    }

    public void Init(GameObject target, RythmContext rhythmContext, int electricFloorStartBeat)
    {
        soundEffectsScheduler = gameObject.AddComponent<SoundEffectsScheduler>();
        soundEffectsScheduler.Init(rhythmContext.TimeContext);

        TimedEventsQueueConsumer eventsConsumer = target.AddComponent<TimedEventsQueueConsumer>();
        eventsConsumer.Init(rhythmContext.TimedEventsQueue, rhythmContext.TimeContext, rhythmContext.LatencySettings);
        eventsConsumer.RegisterVisualEventAction(UpdateVisualState);
        // GetHitsResult and UpdateState both depend on this flag.
        active = true;
        startingBeat = electricFloorStartBeat;
    }

    public void Deactivate()
    {
        active = false;
        StopFloorActiveSound();
    }

    public void UpdateVisualState(TimedEvent timedEvent)
    {
        IEnumerable<FloorGroup> groups = idToGroupMap.Values;
        bool damageActive = false;
        // A set, so each countdown sound plays once per beat however many floors share that
        // countdown.
        HashSet<int> hitAudioStep = new HashSet<int>();
        foreach (FloorGroup group in groups)
        {
            foreach (FloorData floorData in group.Floors)
            {
                ElectricFloorBase floor = floorData.Floor;

                if (!active)
                {
                    floor.ShowDisabled();
                    continue;
                }

                int step = GetStepFromBeat(floorData, timedEvent.Beat);
                if (IsStepCountdown(step, out int countdown))
                {
                    floor.ShowCountdown(countdown);
                    if(countdown <= 3)
                    {
                        // Countdowns 3, 2 and 1 map to sound indices 2, 1 and 0, so
                        // electricExplosionSounds needs at least three entries.
                        hitAudioStep.Add(countdown - 1);
                    }
                }
                else if(step >= 0)
                {
                    if(step < floorData.Duration)
                    {
                        damageActive = true;
                        floor.ShowTriggered();
                    }
                    else
                    {
                        floor.ShowDisabled();
                    }

                    // The first damage beat of any floor restarts the looping active sound.
                    if(step == 0)
                    {
                        PlayFloorActiveSound();
                    }
                }
            }
        }

        foreach(int step in hitAudioStep)
        {
            electricExplosionSounds[step].Play();
        }

        // The loop stops only on a beat where no floor is in its damage window.
        if (!damageActive)
        {
            StopFloorActiveSound();
        }
    }

    /// <summary>
    /// Triggers only floors that are active and in their damage window on this beat, and merges
    /// their hits.
    /// </summary>
    public HitsResult GetHitsResult(TimedEvent timedEvent)
    {
        List<Entity> hitEntities = new List<Entity>();

        IEnumerable<FloorGroup> groups = idToGroupMap.Values;
        bool playerInStart = false;
        bool playerInEnd = false;
        foreach (FloorGroup group in groups)
        {
            foreach (FloorData floorData in group.Floors)
            {
                ElectricFloorBase floor = floorData.Floor;

                int step = GetStepFromBeat(floorData, timedEvent.Beat);
                if (active && IsStepDamage(floorData, step))
                {
                    ElectricFloorBeheaviour.TriggerResult trigger = floor.Trigger();
                    hitEntities.AddRange(trigger.HitEnemiesEntities);
                    if (trigger.PlayerInOnMovementStart)
                    {
                        playerInStart = true;
                    }
                    if (trigger.PlayerInOnMovementEnd)
                    {
                        playerInEnd = true;
                    }
                }
            }
        }

        // The player counts as hit only when the movement start and end points are each inside
        // some damaging floor, which need not be the same floor.
        if (playerInStart && playerInEnd)
        {
            hitEntities.Add(GameplayManager.GetInstance().Player.Entity);
        }

        // Distinct removes an entity reached by more than one floor.
        return new HitsResult(hitEntities.Distinct().ToList());
    }

    public void UpdateState(TimedEvent timedEvent)
    {
        IEnumerable<FloorGroup> groups = idToGroupMap.Values;
		bool surfaceUpdatesNeeded = false;
        foreach (FloorGroup group in groups)
        {
            foreach (FloorData floorData in group.Floors)
            {
                ElectricFloorBase floor = floorData.Floor;

                int step = GetStepFromBeat(floorData, timedEvent.Beat);
                // The modifier is on during the damage window and during the last three countdown
                // beats before it.
                bool navMeshModifierEnabled = active && (IsStepDamage(floorData, step) || (IsStepCountdown(step, out int countdown) && countdown <= 3));
                if(floor.NavMeshModifierEnabled != navMeshModifierEnabled)
                {
                    surfaceUpdatesNeeded = true;
                }

                if (navMeshModifierEnabled)
                {
                    floor.EnableNavMeshModifier();
                }
                else
                {
                    floor.DisableNavMeshModifier();
                }
            }
        }
		if(surfaceUpdatesNeeded)
		{
			// The nav mesh is rebuilt only when at least one floor's modifier changed on this
			// beat.
			navMeshSurface.UpdateNavMesh(navMeshSurface.navMeshData);
		}
    }

    private int GetStepFromBeat(FloorData floorData, int beat)
    {
        // The cycle is Cooldown countdown beats followed by Duration damage beats. For example,
        // with Cooldown 3, Duration 2, offset 0 and start beat 10, beats 10 to 14 give steps -3,
        // -2, -1, 0 and 1, and beat 15 starts again at -3. Duration plus Cooldown must be nonzero,
        // or the modulo throws DivideByZeroException. Beats before the start give a negative
        // remainder, which produces larger countdowns.
        return (beat - startingBeat - floorData.Offset) % (floorData.Duration + floorData.Cooldown) - floorData.Cooldown;
    }

    private bool IsStepDamage(FloorData floorData, int step)
    {
        return step >= 0 && step < floorData.Duration;
    }

    private bool IsStepCountdown(int step, out int countdown)
    {
        // Negates the step, so step -3 gives countdown 3. The value only means something when the
        // method returns true.
        countdown = -step;

        return step < 0;
    }

	/// <summary>
	/// Stopping first keeps a single tracked instance of the loop.
	/// </summary>
	private void PlayFloorActiveSound()
	{
        StopFloorActiveSound();
        floorActiveSoundPlayData = soundEffectsScheduler.Play(floorActiveSound);
    }

	private void StopFloorActiveSound()
	{
		// Null until the first play. The handle is kept after stopping, so Stop may run on it
		// again.
		if(floorActiveSoundPlayData != null) 
			floorActiveSoundPlayData.Stop();
	}

    public class HitsResult
    {
        public IReadOnlyList<Entity> HitEntities { get; }

        public HitsResult(IReadOnlyList<Entity> hitEntities)
        {
            HitEntities = hitEntities;
        }
    }
}
