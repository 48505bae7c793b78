/*
 * Finds destructible obstacles along a dash and tests whether a raycast hit belongs to one, both
 * against a ground mask fixed at construction.
 */
using System.Collections.Generic;
using UnityEngine;

public class DashAttackObstacleDestroyer
{
    private readonly LayerMask groundLayer;

    public DashAttackObstacleDestroyer(LayerMask groundLayer)
    {
        this.groundLayer = groundLayer;
    }

    public IReadOnlyList<IDestructibleObject> GetObstaclesToDestroy(Vector3 dashStartPoint, Vector3 dashEndPoint)
    {
        // extend the line to make sure that it captures the player completely
        var diff = dashEndPoint - dashStartPoint;
        // Radius 0.5, with the end-plane limit off, so roots beyond the end point still count.
        return DestructibleObstaclesUtils.GetObstaclesBetweenPoints(dashStartPoint, dashEndPoint + diff.normalized * .4f, groundLayer, .5f, false);
    }

    public bool IsHitDestructible(RaycastHit hit)
    {
        if (hit.rigidbody != null)
        {
            var obstacleModelBehaviour = hit.rigidbody.GetComponent<ObstacleModelBehaviour>();
            if (obstacleModelBehaviour != null)
            {
                // A hit counts only when its rigidbody has an ObstacleModelBehaviour whose
                // RootObject holds a DestructibleBehaviour in its children.
                return obstacleModelBehaviour.RootObject.GetComponentInChildren<DestructibleBehaviour>() != null;
            }
        }

        return false;
    }
}
