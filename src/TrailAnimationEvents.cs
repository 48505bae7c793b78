/*
 * Turns emission on or off for every ParticleSystem found under this object, searched again on
 * each call. Starting clears existing particles first, so each trail begins empty.
 */
using UnityEngine;

public class TrailAnimationEvents : MonoBehaviour
{
    public void StartEmitting()
    {
        var particleSystems = GetComponentsInChildren<ParticleSystem>();
        foreach (var ps in particleSystems)
        {
            ps.Clear();
            var emission = ps.emission;
            emission.enabled = true;
            ps.Play();
        }
    }

    public void StopEmitting()
    {
        var particleSystems = GetComponentsInChildren<ParticleSystem>();
        foreach (var ps in particleSystems)
        {
            ps.Stop();
            var emission = ps.emission;
            emission.enabled = false;
        }
    }   
}
