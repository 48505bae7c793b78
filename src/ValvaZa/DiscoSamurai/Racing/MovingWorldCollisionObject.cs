/*
 * Moves a rigidbody with its child colliders by a given offset and returns what it ran into,
 * leaving out colliders an optional filter rejects; it also handles its own despawn and
 * out-of-view check in the same way as GameObjectAutoDespawnBehaviour.
 */
namespace ValvaZa.DiscoSamurai.Racing
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using UnityEngine;
    using MibeNo.Utility;

    public class MovingWorldCollisionObject : IMovingWorldCollisionObject, IAutoDespawnwable
    {
        private readonly Rigidbody rigidbody;
        private readonly float viewDistance;

        private Action onDespawn = null;
        private Collider[] colliders;
        private Func<Collider, bool> ignoreCollider;

        public MovingWorldCollisionObject(Rigidbody rigidbody, float viewDistance)
        {
            this.rigidbody = rigidbody;
            this.viewDistance = viewDistance;
            // Child colliders are gathered once here, so colliders added later are not checked in
            // Move.
            this.colliders = rigidbody.GetComponentsInChildren<Collider>();
        }

        public List<Collider> Move(Vector3 movement)
        {
            // The sweep runs now, from the position before the move, but the Select and Where are
            // deferred until the final ToList. With no filter set the null-conditional call yields
            // null, which is not true, so every collider is kept.
            var hits = rigidbody.SweepTestAll(movement.normalized, movement.magnitude)
                .Select(x => x.collider)
                .Where(x => ignoreCollider?.Invoke(x) != true);
            var overlappedColliders = new List<Collider>();
            foreach (var collider in colliders)
            {
                overlappedColliders.AddRange(collider.Overlap(-1, QueryTriggerInteraction.Ignore).Where(x => ignoreCollider?.Invoke(x) != true));
            }
            rigidbody.position += movement;
            rigidbody.transform.position = rigidbody.position;
            return hits.Concat(overlappedColliders).ToList();
        }

        public bool IsOutOfView()
        {
            return rigidbody.transform.localPosition.z < -viewDistance;
        }

        public void Despawn()
        {
            GameObject.Destroy(rigidbody.gameObject);
            onDespawn?.Invoke();
        }

        public void AddOnDespawnAction(Action action)
        {
            onDespawn += action;
        }

        public void SetIgnoreCollider(Func<Collider, bool> ignoreCollider)
        {
            this.ignoreCollider = ignoreCollider;
        }
    }
}
