/*
 * Gathers every component of one type on this object and its active children once, at Awake, and
 * forwards a call to each of them.
 */
using UnityEngine;

namespace EnemySequencesSystem
{
    public abstract class AttackComponentsCollection<TComp> : MonoBehaviour
    {
        protected TComp[] components;

        private void Awake()
        {
            this.components = GetComponentsInChildren<TComp>();
        }

        /// <summary>
        /// Must not run before Awake, while components is still null.
        /// </summary>
        protected void PerformOnAll(System.Action<TComp> perform)
        {
            foreach (TComp component in components)
            {
                perform(component);
            }
        }
    }
}
