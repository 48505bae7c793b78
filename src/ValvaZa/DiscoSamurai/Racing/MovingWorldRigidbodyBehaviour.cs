/*
 * Moves a rigidbody by an offset and returns the colliders its sweep along that path touched,
 * minus any the optional filter rejects; unlike MovingWorldCollisionObject it adds no overlap
 * check and has no despawn handling.
 */
namespace ValvaZa.DiscoSamurai.Racing
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using UnityEngine;

    public class MovingWorldRigidbodyBehaviour : IMovingWorldCollisionObject
    {
        private readonly Rigidbody rigidbody;

        private Func<Collider, bool> ignoreCollider;

        public MovingWorldRigidbodyBehaviour(Rigidbody rigidbody)
        {
            this.rigidbody = rigidbody;
        }

        public List<Collider> Move(Vector3 movement)
        {
            // The list is built before the move, so the sweep and the filter both see the old
            // position.
            List<Collider> hits = rigidbody.SweepTestAll(movement.normalized, movement.magnitude).Select(x => x.collider)
                .Where(x => ignoreCollider?.Invoke(x) != true)
                .ToList();
            rigidbody.position += movement;
            rigidbody.transform.position = rigidbody.position;
            return hits;
        }

        public void SetIgnoreCollider(Func<Collider, bool> ignoreCollider)
        {
            this.ignoreCollider = ignoreCollider;
        }
    }
}
