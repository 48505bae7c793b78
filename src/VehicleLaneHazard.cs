/*
 * Runs a lane hazard in which a vehicle crosses the lane on a fixed beat cycle, with warnings,
 * audio, nav-mesh blocking and run-over kills. Prepare stores the rhythm context, parks the
 * vehicle before the lane and hides it. ActivateAutomatic shows it and subscribes three handlers
 * to a timed-events consumer and one to level restarts. Each handler maps an event's beat to a
 * slot in a cycle of beatsCooldown beats shifted by beatsOffset: slot 0 launches the vehicle,
 * slots 0–3 keep a nav-mesh modifier enabled, and visual slots drive lane flashes and arrow danger
 * levels. Update moves a launched vehicle every frame and, while active, kills each living entity
 * it hits.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.AI;
using MibeNo.Utility;
using Unity.AI.Navigation;
using Assets.IUnified;

public class VehicleLaneHazard : MonoBehaviour
{
    /// <summary>
    /// Lets a serialized field hold the vehicle interface.
    /// </summary>
    [Serializable] private class ILaneHazardVehicleContainer : IUnifiedContainer<ILaneHazardVehicleBehaviour> { }
    
    [SerializeField] private int beatsOffset;
    [SerializeField] private int beatsCooldown = 8;
    [Foldout("Logic"), SerializeField] private HazardLaneDefinition laneDefinition;
    [Foldout("Logic"), SerializeField] private VehicleLaneVisuals laneVisuals;
    [Foldout("Logic"), SerializeField] private ILaneHazardVehicleContainer vehicleContainer;
    [Foldout("Logic"), SerializeField] private TimedEventsQueueConsumer timedEventsQueueConsumer;
    [Foldout("Logic"), SerializeField] private RythmContext rhythmContext;
    [Foldout("Logic"), SerializeField] private NavMeshModifierVolume navMeshModifierVolume;
    [Foldout("Logic"), SerializeField] private NavMeshSurface navMeshSurface;
    [Foldout("Logic"), SerializeField] private LaneArrowsWarning laneArrowsWarning;

    public event Action<Entity> OnHit;
    private ILaneHazardVehicleBehaviour Vehicle => vehicleContainer.Result;

    private bool movementEnabled = false;
    private bool active = false;
    private int? vehicleSpawnedBeat = null;
    /// <summary>
    /// Speed covers the active area in half a beat, e.g. a 6-unit area at 0.5 s per beat gives 6 /
    /// 0.25 = 24 units/s.
    /// </summary>
    private float Speed => laneDefinition.ActiveAreaDistance / (rhythmContext.BeatSystem.SecondsPerBeat * 0.5f);

    private void Start()
    {
        // Forwards the vehicle's own hit reports to this hazard's listeners.
        Vehicle.OnHit += (entity) => OnHit?.Invoke(entity); 
    }

    public void Prepare(RythmContext rhythmContext)
    {
        this.rhythmContext = rhythmContext;
        SetVehicleAtStartPosition();
        Vehicle.Hide();
    }

    public void SetNavMeshSurface(NavMeshSurface navMeshSurface)
    {
        this.navMeshSurface = navMeshSurface;
    }

    public void ActivateAutomatic()
    {
        active = true;
        Vehicle.Show();
        
        // Reuses a consumer assigned in the inspector, otherwise adds one.
        if (timedEventsQueueConsumer == null)
        {
            timedEventsQueueConsumer = gameObject.AddComponent<TimedEventsQueueConsumer>();
        }

        timedEventsQueueConsumer.Init(rhythmContext.TimedEventsQueue, rhythmContext.TimeContext, rhythmContext.LatencySettings);
        timedEventsQueueConsumer.RegisterEventAction(OnEventConsumed);
        timedEventsQueueConsumer.RegisterVisualEventAction(OnVisualEventConsumed);
        timedEventsQueueConsumer.RegisterAudioEventAction(OnAudioEventConsumed);

        GameplayManager gameplayManager = Singleton<GameplayManager>.GetInstance();
        // Unsubscribed in OnDestroy.
        gameplayManager.OnLevelRestart += OnLevelRestart;
    }
    
    public void Deactivate()
    {
        active = false;
        // Collisions are turned off so a vehicle still moving can't hit anything; Update also
        // skips hits while inactive. Movement keeps going until the next slot 0 parks it.
        Vehicle.DisableCollisions();
        laneArrowsWarning.FadeOut();
    }

    private void OnDestroy()
    {
        GameplayManager gameplayManager = Singleton<GameplayManager>.GetInstance();
        gameplayManager.OnLevelRestart -= OnLevelRestart;
    }

    private void OnLevelRestart()
    {
        Vehicle.OnLevelRestart();
    }

    private void SpawnVehicle()
    {
        movementEnabled = true;
        SetVehicleAtStartPosition();
        Vehicle.OnSpawn();
    }

    private void SetVehicleAtStartPosition()
    {
        // The vehicle is placed 3.25 beats of travel behind the lane start, at its current height;
        // since Speed is distance over half a beat, this is always 6.5 active-area lengths, e.g.
        // 39 units for a 6-unit area, whatever the tempo.
        Vector3 futureStartPosition = laneDefinition.StartPoint - (laneDefinition.ActiveAreaDirection * (Speed * rhythmContext.BeatSystem.SecondsPerBeat * 3.25f));
        futureStartPosition.y = Vehicle.GetPosition().y;
        Vehicle.SetPosition(futureStartPosition);
    }

    private void OnEventConsumed(TimedEvent timedEvent)
    {
        //Get current saint index in the list of saints starting from 0
        int saintIndex = (timedEvent.Beat - beatsOffset).Mod(beatsCooldown);

        //Saint is coming (at start of the lane)
        if (saintIndex == 0)
        {
            // With beatsOffset 2 and beatsCooldown 8, beats 2, 10, 18 and so on are slot 0.
            if(active)
            {
                // Recording the beat lets the visual handler know a launch has happened; it is not
                // cleared here, so warnings continue on later cycles while active.
                vehicleSpawnedBeat = timedEvent.Beat;
                SpawnVehicle();
            }
            else
            {
                // While inactive, slot 0 parks the vehicle and stops it, ending any run still
                // under way.
                SetVehicleAtStartPosition();
                movementEnabled = false;
            }
        }

        //Disabling nav mesh obstacle modifier at the end of the lane, so saint is not under the auto hit sequence anymore.
        bool shouldBeActive = saintIndex <= 3;
        // The nav mesh is rebuilt only when the state flips; with one event per beat it switches
        // on at slot 0 and off at slot 4.
        if (navMeshModifierVolume.enabled != shouldBeActive)
        {
            navMeshModifierVolume.enabled = shouldBeActive;
            navMeshSurface.UpdateNavMesh(navMeshSurface.navMeshData);
        }
    }

    private void OnVisualEventConsumed(TimedEvent timedEvent)
    {
        if(!active)
            return;

        int saintIndex = (timedEvent.Beat - beatsOffset).Mod(beatsCooldown);

        // Warnings only start once the logic handler has recorded a launch.
        if (vehicleSpawnedBeat.HasValue)
        {
            if (saintIndex >= 0 && saintIndex < 4)
            {
                // The lane flash lasts one beat and is shown on slots 0 to 3.
                laneVisuals.ShowWarning(rhythmContext.BeatSystem.SecondsPerBeat);
            }
            
            //Saint has spawned.
            if (saintIndex <= 2)
            {
                // Slots 0, 1 and 2 raise the arrows to danger levels 1, 2 and 3, and slot 3 fades
                // them out.
                laneArrowsWarning.ShowDangerLevel(saintIndex + 1);
            }
            else if(saintIndex == 3)
            {
                laneArrowsWarning.FadeOut();
            }
        }
    }

    private void OnAudioEventConsumed(TimedEvent timedEvent)
    {
        if (!active)
            return;

        int saintIndex = (timedEvent.Beat - beatsOffset).Mod(beatsCooldown);
        if (saintIndex == 0)
        {
            // Audio is cued through the consumer's audio events, separately from the logic spawn.
            Vehicle.OnSpawnAudio();
        }
    }

    private void Update()
    {
        // Movement continues after deactivation until the vehicle is parked, but hits only count
        // while active.
        if (!movementEnabled)
            return;
        
        Vector3 movement = laneDefinition.ActiveAreaDirection * Speed * Time.deltaTime;
        var hittedEntities = Vehicle.Move(movement);
        if(active)
        {
            foreach (Entity entity in hittedEntities)
            {
                HitEntity(entity);
            }
        }
    }

    private void HitEntity(Entity entity)
    {
        // Entities already at zero health are skipped, so a dead entity is not run over again.
        if(entity.CurrentHealth > 0)
        {
            Vehicle.OnImpact(entity);
            // The run-over push is the lane direction flattened to 2D and normalised, scaled by
            // the vehicle's speed.
            entity.KillByRunOver(laneDefinition.ActiveAreaDirection.TopDown3DTo2D().normalized * Speed);
        }
    }
}
