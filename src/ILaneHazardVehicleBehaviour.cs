/*
 * Declares a lane hazard vehicle that moves by a motion vector and returns the entities involved,
 * and that handles visibility, spawning, restart, impacts and a hit event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface ILaneHazardVehicleBehaviour
{
    void OnImpact(Entity entity);
    IReadOnlyList<Entity> Move(Vector3 motion);
    void Show();
    void Hide();
    void OnLevelRestart();
    void OnSpawn();
    void OnSpawnAudio();
    Vector3 GetPosition();
    void SetPosition(Vector3 position);
    void DisableCollisions();

    event Action<Entity> OnHit;
}
