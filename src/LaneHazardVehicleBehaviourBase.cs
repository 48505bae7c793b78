/*
 * Base component for a lane hazard vehicle that moves, reports which entities its motion would
 * hit, and reacts to impacts. Move asks the detector for hits along the motion before moving the
 * vehicle. OnImpact makes the hit entity's movement ignore this vehicle's collider and records
 * that entity. CleanUpCollisionChanges undoes those ignores on level restart or destroy, and
 * OnSpawn shows one random model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.MovementSystems;
using UnityEngine;
using UnityEngine.Serialization;


public abstract class LaneHazardVehicleBehaviourBase : MonoBehaviour, ILaneHazardVehicleBehaviour
{
    [SerializeField]
    private ParticleSystem impactParticles;
    [SerializeField]
    private VehicleTargetDetector targetDetector;
    [SerializeField]
    private Collider collider;
    [SerializeField]
    private GameObject vehicle;
    [SerializeField]
    private Transform models;
    public abstract void OnSpawnAudio();
    public Vector3 GetPosition() => vehicle.transform.position;

    public void SetPosition(Vector3 position)
    {
        vehicle.transform.position = position;
    }

    public event Action<Entity> OnHit;

    private void OnDestroy()
    {
        CleanUpCollisionChanges();
    }

    private List<Entity> hitEntities = new();

    public IReadOnlyList<Entity> Move(Vector3 motion)
    { 
        // Hits are found before the position changes, so they cover the path starting from the
        // current position.
        var hits = targetDetector.GetMotionHits(motion);
        
        vehicle.transform.position += motion;

        return hits;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnImpact(Entity entity)
    {
        impactParticles.GetComponent<CustomUpdateParticles>().Play();
        entity.GetComponentInChildren<CharacterMovementNew>().IgnoreColliders(collider);
        hitEntities.Add(entity);
        OnHit?.Invoke(entity);
    }

    public void OnLevelRestart()
    {
        CleanUpCollisionChanges();
    }

    public void OnSpawn()
    {
        // The integer Range excludes its upper bound, so any child can be chosen; with no children
        // the loop does nothing.
        var selectedIndex = UnityEngine.Random.Range(0,models.childCount);

        for (int i = 0; i < models.childCount; i++)
        {
            models.GetChild(i).gameObject.SetActive(i == selectedIndex);
        }
    }

    private void CleanUpCollisionChanges()
    {
        // Null entries are skipped and then cleared.
        foreach (var entity in hitEntities.Where(x => x != null))
        {
            entity.GetComponentInChildren<CharacterMovementNew>().UnignoreColliders(collider);
        }
        
        hitEntities.Clear();
    }

    public void DisableCollisions()
    {
        collider.enabled = false;
    }
}
