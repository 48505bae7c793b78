/*
 * In the editor, outside play mode, keeps the particle system's emission rate proportional to the
 * volume of its shape module's scale box.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VolumeBasedParticlesEmmission : MonoBehaviour
{
    [SerializeField] private float emissionsPerUnitVolume = 10;

    private void Update()
    {
        // Returns during play, so the rate is not recalculated at runtime.
        if (Application.isPlaying)
        {
            return;
        }

        ParticleSystem particleSystem = GetComponent<ParticleSystem>();
        if (particleSystem == null)
        {
            return;
        }

        // The emission module is a struct view onto the particle system, so setting rateOverTime
        // on this copy changes the system itself.
        ParticleSystem.EmissionModule emission = particleSystem.emission;
        // For example, a scale of (2, 1, 3) gives a volume of 6, which at the default of 10 per
        // unit makes 60 particles per second.
        float volume = particleSystem.shape.scale.x * particleSystem.shape.scale.y * particleSystem.shape.scale.z;
        emission.rateOverTime = emissionsPerUnitVolume * volume;
    }
}
