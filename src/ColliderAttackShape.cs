/*
 * Queries a collider hit area for entities, destructible obstacles or a single point. Each query
 * turns the user's rigidbody to face the attack direction, queries the hit area, and then restores
 * the old rotation. Target queries keep only living entities. Obstacle queries map colliders
 * through their attached rigidbodies to unique DestructibleBehaviour components.
 */
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

public class ColliderAttackShape : AttackShape
{
    [SerializeField]
    private Transform user;

    [SerializeField]
    private Collider hitArea;

    [SerializeField]
    private LayerMask hitLayers;

    [SerializeField]
    private LayerMask destructibleEnviroLayer;

    public LayerMask HitLayers => hitLayers;

    public override Entity[] GetTargetsInRange(Vector3 attackDirection)
    {
        Rigidbody userRigidbody = user.GetComponent<Rigidbody>();
        Quaternion oldRot = userRigidbody.rotation;
        // The rigidbody is turned to face the attack direction for this query and restored right
        // after it.
        userRigidbody.rotation = Quaternion.LookRotation(attackDirection);
        Collider[] foundColliders = hitArea.Overlap(HitLayers, QueryTriggerInteraction.Ignore);
        userRigidbody.rotation = oldRot;
        
        // Colliders without an Entity yield null, and EntityIsAlive filters those out.
        return foundColliders.Select(x => x.GetComponent<Entity>()).Where(EntityIsAlive).ToArray();
    }

    public DestructibleBehaviour[] GetDestructibleObstacles(Vector2 direction)
    {
        Rigidbody userRigidbody = user.GetComponent<Rigidbody>();
        Quaternion oldRot = userRigidbody.rotation;
        userRigidbody.rotation = Quaternion.LookRotation(direction.TopDown2DTo3D());
        Collider[] foundColliders = hitArea.Overlap(destructibleEnviroLayer, QueryTriggerInteraction.Ignore);
        userRigidbody.rotation = oldRot;
        // Colliders without a rigidbody are skipped, and Distinct stops an obstacle with several
        // colliders from appearing more than once.
        return foundColliders.Where(x => x.attachedRigidbody != null).Select(x => x.attachedRigidbody.GetComponent<DestructibleBehaviour>()).Where(x=> x != null).Distinct().ToArray();
    }

    public bool CheckPoint(Vector3 position, Vector2 attackDirection)
    {
        Rigidbody userRigidbody = user.GetComponent<Rigidbody>();
        Quaternion oldRot = userRigidbody.rotation;
        userRigidbody.rotation = Quaternion.LookRotation(attackDirection.TopDown2DTo3D());
        Vector3 closestPoint = hitArea.ClosestPoint(position);
        userRigidbody.rotation = oldRot;

        // ClosestPoint returns the position itself when the position lies inside the collider, so
        // a distance within 0.01 means inside or on the surface.
        return Vector3.Distance(position, closestPoint) <= 0.01;
    }
}
