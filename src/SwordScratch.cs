using MibeNo.Utility;
using UnityEngine;

/// <summary>
/// Sparks left where a sword strike scrapes a wall or an obstacle. Spawned per strike; PlayAt
/// places it on the contact point and plays its particles, and the stop action decides what
/// happens to the object once they end.
/// </summary>
public class SwordScratch : MonoBehaviour
{
    /// <summary>
    /// The particle system on this object; its children play with it.
    /// </summary>
    [SerializeField]
    private ParticleSystem scratchParticles;

    /// <summary>
    /// With ParticleSystemStopAction.Destroy the spawned object removes itself once its particles
    /// have played.
    /// </summary>
    public void PlayAt(Vector3 position, Quaternion rotation, ParticleSystemStopAction stopAction)
    {
        transform.SetPositionAndRotation(position, rotation);

        scratchParticles.SetStopAction(stopAction);
        scratchParticles.Play(true);
    }
}
