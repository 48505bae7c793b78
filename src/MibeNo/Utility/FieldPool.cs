using System;
using System.Collections.Generic;
using UnityEngine;

namespace MibeNo.Utility
{
    /// <summary>
    /// Makes clones of a template that sits in the hierarchy (a list row, a bar segment, ...) under
    /// the template's parent, and reuses them. The template itself is hidden and never handed out.
    /// Clones beyond the requested count are kept hidden for later requests.
    /// </summary>
    [Serializable]
    public class FieldPool<T> where T : Component
    {
        [SerializeField] private T instanceTemplate;

        private List<T> createdInstances;
        private List<T> instances;
        private bool initialized;

        public T InstanceTemplate => instanceTemplate;

        /// <summary>
        /// The instances of the last PrepareInstances call, in sibling order; empty before it.
        /// </summary>
        public IReadOnlyList<T> Instances
        {
            get
            {
                Init();
                return instances;
            }
        }

        /// <summary>
        /// Hides the template. Runs by itself on first use; calling it early (in Awake) keeps the
        /// template from showing until the first PrepareInstances.
        /// </summary>
        public void Init()
        {
            if (initialized)
            {
                return;
            }

            initialized = true;
            createdInstances = new List<T>();
            instances = new List<T>();
            instanceTemplate.gameObject.SetActive(false);
        }

        /// <summary>
        /// Makes Instances hold exactly count active clones, creating new ones only when fewer
        /// than count were ever made; the rest are deactivated.
        /// </summary>
        public void PrepareInstances(int count)
        {
            Init();

            // Clones destroyed with their scene are dropped, so they are replaced rather than
            // handed out.
            createdInstances.RemoveAll(x => x == null);

            Transform parent = instanceTemplate.transform.parent;
            while (createdInstances.Count < count)
            {
                createdInstances.Add(UnityEngine.Object.Instantiate(instanceTemplate, parent));
            }

            instances.Clear();
            for (int i = 0; i < createdInstances.Count; i++)
            {
                bool used = i < count;
                createdInstances[i].gameObject.SetActive(used);
                if (used)
                {
                    instances.Add(createdInstances[i]);
                }
            }
        }
    }
}
