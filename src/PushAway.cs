/*
 * Pushes enemies out of this trigger every physics step. Colliders whose objects have an
 * EnemyController are collected on entry and dropped on exit. The user object is skipped. Each
 * step, the push is strongest for targets closest to this object and falls to zero at maxDistance.
 */
using System.Collections.Generic;
using MibeNo.Utility;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PushAway : MonoBehaviour
{
    [SerializeField]
    private float maxForce = 5f;
    [SerializeField]
    private float maxDistance = 1f;

    [SerializeField]
    private GameObject user;

    private HashSet<Collider> targetsInRange = new HashSet<Collider>();

    private void Awake()
    {

    }

    private void OnTriggerEnter(Collider other)
    {
        // Compares the collider's own GameObject, so only a collider directly on the user object
        // is skipped.
        if (other.gameObject == user)
        {
            return;
        }

        if (other.GetComponent<EnemyController>() == null)
        {
            return;
        }

        targetsInRange.Add(other);
    }

    private void OnTriggerExit(Collider other)
    {
        targetsInRange.Remove(other);
    }

    private void FixedUpdate()
    {
        foreach (var target in targetsInRange)
        {
            if (target == null)
            {
                continue;
            }

            // If this object's position is inside the target collider, ClosestPoint returns that
            // position. The distance is then 0 and the push is at full strength.
            var targetsClosestPointToMe = target.ClosestPoint(transform.position);
            float distance = Vector2.Distance(SpaceUtils.TopDown3DTo2D(transform.position), SpaceUtils.TopDown3DTo2D(targetsClosestPointToMe));
            // Lerp clamps its parameter to 0–1, so targets at maxDistance or beyond get no push.
            // Example: maxForce 5, maxDistance 1 and distance 0.5 give t = 0.25 and a force of
            // 3.75.
            float force = Mathf.Lerp(maxForce, 0f, Mathf.Pow(distance / maxDistance, 2));
            // Direction runs between the full 3D positions, while distance is measured only in the
            // top-down plane.
            var direction = target.transform.position - transform.position;
            target.GetComponent<MibeNo.MovementSystems.CharacterMovementNew>().AddForce(direction.normalized * force * 10f * Time.fixedDeltaTime);
        }

        // Destroyed colliders compare equal to null and are skipped above. They are removed after
        // the loop because the set can't change during foreach.
        targetsInRange.RemoveWhere(x => x == null);
    }
}
