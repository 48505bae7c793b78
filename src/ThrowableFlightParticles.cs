using MibeNo.Utility;
using UnityEngine;

/// <summary>
/// The trail particles of a thrown object. They ride on the flying object while it moves, and are
/// detached on arrival so the particles already emitted can play out.
/// </summary>
public class ThrowableFlightParticles
{
    public ParticleSystem ParticleSystem { get; }

    public ThrowableFlightParticles(ParticleSystem particleSystem)
    {
        ParticleSystem = particleSystem;
    }

    /// <summary>
    /// The particles move along with their emitter, which flies at flightSpeed. To keep the trail
    /// as designed, each particle's start speed is lowered by the flight speed along the flight
    /// direction the emitter faces, so emitted particles are left behind instead of being carried.
    /// Call once, before Play.
    /// </summary>
    public void SimulateCorrection(Vector3 lookDirection, float flightSpeed)
    {
        if (lookDirection != Vector3.zero)
        {
            ParticleSystem.transform.rotation = Quaternion.LookRotation(lookDirection);
        }

        ParticleSystem.MainModule main = ParticleSystem.main;
        ParticleSystem.MinMaxCurve startSpeed = main.startSpeed;
        if (startSpeed.mode == ParticleSystemCurveMode.TwoConstants)
        {
            startSpeed.constantMin -= flightSpeed;
            startSpeed.constantMax -= flightSpeed;
        }
        else
        {
            startSpeed.constant -= flightSpeed;
        }
        main.startSpeed = startSpeed;
    }

    /// <summary>
    /// Unparents the particles where they are, stops their emission and lets the system destroy
    /// itself once the emitted particles are gone.
    /// </summary>
    public void Detach()
    {
        if (ParticleSystem == null)
        {
            return;
        }

        ParticleSystem.transform.SetParent(null, true);
        ParticleSystem.SetStopAction(ParticleSystemStopAction.Destroy);
        ParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
    }
}
