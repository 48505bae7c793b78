/*
 * Hazard reacting to a target's start and arrival, given movement direction and extra damage; the
 * start result says whether the entity will be killed.
 */
using UnityEngine;

public interface IEnvironmentHazard
{
    GameObject GameObject { get; }

    public void OnTargetArrive(Entity target, Vector2 targetMovementDirection, int extraDamage);

    IEnvironmentHazard.StartResult OnStart(Entity target, Vector2 targetMovementDirection, int extraDamage);

    public class StartResult
    {
        public bool WillKillEntity { get; }

        public StartResult(bool willKillEntity)
        {
            WillKillEntity = willKillEntity;
        }
    }
}
