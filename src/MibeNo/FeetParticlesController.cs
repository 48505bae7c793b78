/*
 * Turns a foot-dust particle system on while at least one caller has asked for it. Callers
 * register or unregister any object as an activator. Emission is switched by setting the
 * rate-over-distance multiplier to its recorded value or to 0.
 */
namespace MibeNo
{
    using UnityEngine;
    using System.Collections.Generic;

    public class FeetParticlesController : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem feetParticles;

        [SerializeField, HideInInspector]
        private float originalRateOverDistanceMultiplier;
        [SerializeField, HideInInspector]
        private bool initialized;

        /// <summary>
        /// This is a set, so registering the same activator twice counts once, and removing an
        /// unknown one changes nothing.
        /// </summary>
        private HashSet<object> feetParticlesActivators = new HashSet<object>();

        private void Awake()
        {
            if (initialized)
            {
                return;
            }

            // Recorded once, guarded by the serialized initialized flag, so the authored rate is
            // the one that is restored.
            originalRateOverDistanceMultiplier = feetParticles.emission.rateOverDistanceMultiplier;
            SetFeetParticlesEmission(false);

            initialized = true;
        }

        public void RegisterFeetParticlesActivator(object activator)
        {
            feetParticlesActivators.Add(activator);
            SetFeetParticlesEmission(feetParticlesActivators.Count > 0);
        }

        public void UnregisterFeetParticlesActivator(object activator)
        {
            feetParticlesActivators.Remove(activator);
            SetFeetParticlesEmission(feetParticlesActivators.Count > 0);
        }

        private void SetFeetParticlesEmission(bool enabled)
        {
            if (feetParticles == null)
            {
                return;
            }

            // The emission module is a struct handle, and assigning through the local changes the
            // particle system.
            var emission = feetParticles.emission;
            emission.rateOverDistanceMultiplier = enabled ? originalRateOverDistanceMultiplier : 0;
        }
    }
}
