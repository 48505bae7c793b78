/*
 * Holds registered objects and, each frame, unregisters and despawns those that report being out
 * of view.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class AutoDespawner : MonoBehaviour
    {
        private List<IAutoDespawnwable> autoDespawnableObjects = new List<IAutoDespawnwable>();

        private void Update()
        {
            // ToList takes a snapshot of the matches, so removing from the list inside the loop is
            // allowed.
            foreach (IAutoDespawnwable autoDespawnableObject in autoDespawnableObjects.Where(x => x.IsOutOfView()).ToList())
            {
                autoDespawnableObjects.Remove(autoDespawnableObject);
                autoDespawnableObject.Despawn();
            }
        }

        public void RegisterObject(IAutoDespawnwable autoDespawnwableObject)
        {
            autoDespawnableObjects.Add(autoDespawnwableObject);
        }
    }
}
