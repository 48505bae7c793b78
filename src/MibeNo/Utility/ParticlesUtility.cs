using UnityEngine;

namespace MibeNo.Utility
{
    public static class ParticlesUtility
    {
        /// <summary>
        /// Sets what the particle system does once it has stopped and its particles are gone, e.g.
        /// Destroy removes a spawned effect after it has played out.
        /// </summary>
        public static void SetStopAction(this ParticleSystem particleSystem, ParticleSystemStopAction stopAction)
        {
            ParticleSystem.MainModule main = particleSystem.main;
            main.stopAction = stopAction;
        }

        /// <summary>
        /// Turns the emission module on, so the system spawns particles again while it plays.
        /// </summary>
        public static void EnableEmission(this ParticleSystem particleSystem)
        {
            ParticleSystem.EmissionModule emission = particleSystem.emission;
            emission.enabled = true;
        }

        /// <summary>
        /// Turns the emission module off; particles already spawned live out their lifetime.
        /// </summary>
        public static void DisableEmission(this ParticleSystem particleSystem)
        {
            ParticleSystem.EmissionModule emission = particleSystem.emission;
            emission.enabled = false;
        }
    }
}
