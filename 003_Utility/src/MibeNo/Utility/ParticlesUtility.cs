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
    }
}
