/*
 * Lets a GameObject destroy itself and notify listeners, and tells when it has fallen more than
 * viewDistance behind along its local z axis.
 */
namespace ValvaZa.DiscoSamurai.Racing
{
    using System;
    using UnityEngine;
    using MibeNo;

    public class GameObjectAutoDespawnBehaviour : IAutoDespawnwable
    {
        private readonly GameObject gameObject;
        private readonly float viewDistance;

        private Action onDespawn = null;

        public GameObjectAutoDespawnBehaviour(GameObject gameObject, float viewDistance)
        {
            this.gameObject = gameObject;
            this.viewDistance = viewDistance;
        }

        public void Despawn()
        {
            // Destroy takes effect at the end of the frame, so the despawn actions still run while
            // the object exists.
            GameObject.Destroy(gameObject);
            onDespawn?.Invoke();
        }

        public bool IsOutOfView()
        {
            return gameObject.transform.localPosition.z < -viewDistance;
        }

        public void AddOnDespawnAction(Action action)
        {
            onDespawn += action;
        }
    }
}
