/*
 * Keeps characters out of this trigger each physics step, by moving them directly or by adding
 * force, as mode selects. Colliders enter the target set unless they are listed as ignored or have
 * no enabled CharacterMovementNew. They leave the set on trigger exit. The push is strongest at
 * the centre and falls to zero at maxDistance.
 */
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PushAwayCharacters : MonoBehaviour
{
    [SerializeField]
    private float maxForce = 5f;
    [SerializeField]
    private float maxDistance = 1f;

    [SerializeField]
    private Collider[] ignoredColliders;
    [SerializeField]
    private PushAwayMode mode;

    private HashSet<Collider> targetsInRange = new HashSet<Collider>();

    /// <summary>
    /// Offset moves the character by the push directly. AddForce hands it to the movement system as
    /// force.
    /// </summary>
    private enum PushAwayMode
    {
        Offset,
        AddForce
    }

    private void Awake()
    {

    }

    private void OnTriggerEnter(Collider other)
    {
        if (ignoredColliders.Contains(other))
        {
            return;
        }

        var characterMovement = other.GetComponent<MibeNo.MovementSystems.CharacterMovementNew>();
        // Enabled is checked only on entry. A character whose movement is disabled later keeps
        // being pushed until it exits.
        if (characterMovement == null || !characterMovement.enabled)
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

            var targetsClosestPointToMe = target.ClosestPoint(transform.position);
            float distance = Vector2.Distance(SpaceUtils.TopDown3DTo2D(transform.position), SpaceUtils.TopDown3DTo2D(targetsClosestPointToMe));
            // Lerp clamps its parameter to 0–1, so targets at maxDistance or beyond get nothing.
            // Example: maxForce 5, maxDistance 1 and distance 0.5 give 3.75.
            float force = Mathf.Lerp(maxForce, 0f, Mathf.Pow(distance / maxDistance, 2));
            var direction = target.transform.position - transform.position;
            if (mode == PushAwayMode.Offset)
            {
                // Example: force 3.75 with a fixed step of 0.02 gives a displacement of 3.75 × 10
                // × 0.02 = 0.75 along the normalized direction.
                target.GetComponent<MibeNo.MovementSystems.CharacterMovementNew>().Move(direction.normalized * force * 10f * Time.fixedDeltaTime);
            }
            else if (mode == PushAwayMode.AddForce)
            {
                target.GetComponent<MibeNo.MovementSystems.CharacterMovementNew>().AddForce(direction.normalized * force * 10f * Time.fixedDeltaTime);
            }
        }

        // Destroyed colliders read as null and are removed after the loop, since the set can't be
        // changed while it is being iterated.
        targetsInRange.RemoveWhere(x => x == null);
    }
}
