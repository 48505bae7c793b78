/*
 * Wraps a GameObject so the world can move it by plain world-space translation and destroy it once
 * it falls behind a view distance on local z; despawning then runs the registered actions.
 */
namespace ValvaZa.DiscoSamurai.Racing
{
    using System;
    using UnityEngine;

    public class MovingWorldGameObject : IMovingWorldSimpleObject, IAutoDespawnwable
    {
        public GameObject GameObject { get; }

        private readonly float viewDistance;

        private Action onDespawn = null;

        public MovingWorldGameObject(GameObject gameObject, float viewDistance)
        {
            GameObject = gameObject;
            this.viewDistance = viewDistance;
        }

        public bool IsOutOfView()
        {
            // The object is out of view once its local z drops below the negated distance; with
            // 40, z = -40.5 counts.
            return GameObject.transform.localPosition.z < -viewDistance;
        }

        public void Move(Vector3 movement)
        {
            // Translate moves in world space and runs no collision checks.
            GameObject.transform.Translate(movement, Space.World);
        }

        public void Despawn()
        {
            GameObject.Destroy(GameObject);
            onDespawn?.Invoke();
        }

        public void AddOnDespawnAction(Action action)
        {
            // Actions are combined, and one added twice runs twice.
            onDespawn += action;
        }
    }
}
