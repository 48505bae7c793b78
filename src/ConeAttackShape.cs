/*
 * Finds living entities in a cone in front of the user. The user's rigidbody is turned toward the
 * attack direction so the overlap collider is queried in that orientation. Hits are then filtered
 * by their angle from this transform's forward, and the original rotation is restored before
 * returning.
 */
using System.Linq;
using UnityEngine;
using MibeNo.Utility;


public class ConeAttackShape : AttackShape
{
    [SerializeField] private Transform user;
    [SerializeField] private Collider collider;
    [SerializeField] private LayerMask hitLayers;

    [SerializeField] private float coneAngle = 90f;

    public override Entity[] GetTargetsInRange(Vector3 attackDirection)
    {
        Rigidbody rb = user.GetComponent<Rigidbody>();

        var prevRotation = rb.rotation;

        rb.rotation = Quaternion.LookRotation(attackDirection);

        // Trigger colliders are ignored, so only solid colliders on the hit layers are candidates.
        Collider[] colliders = PhysicsUtils.Overlap(collider, hitLayers, QueryTriggerInteraction.Ignore);

        Entity[] targets = colliders
            .Where(x => PositionInCone(x.transform.position))
            .Select(x => x.GetComponent<Entity>())
            .Where(EntityIsAlive).ToArray();

        rb.rotation = prevRotation;

        return targets;
    }

    private bool PositionInCone(Vector3 position)
    {
        // A collider within 0.01 of this position on the XZ plane counts as inside, since its
        // direction would be undefined.
        if (Vector3.Distance(SpaceUtils.OnlyXZ(position), SpaceUtils.OnlyXZ(transform.position)) < 0.01f)
        {
            return true;
        }

        Vector3 direction = (position - transform.position).normalized;

        // The limit is half the cone; the default 90 accepts up to 45 degrees on either side of
        // forward.
        return Vector3.Angle(SpaceUtils.OnlyXZ(transform.forward), direction) <= coneAngle / 2;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;

        // These rays draw the two edges of the cone, rotated by the half angle around the vertical
        // axis.
        Gizmos.DrawRay(transform.position, Quaternion.Euler(0, -coneAngle / 2, 0) * transform.forward);
        Gizmos.DrawRay(transform.position, Quaternion.Euler(0, coneAngle / 2, 0) * transform.forward);
    }
}
