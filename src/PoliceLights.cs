/*
 * Alternates all listed renderers between the red and blue materials on every beat; the start and
 * destroy hooks do nothing.
 */
using UnityEngine;

public class PoliceLights : BeatBasedFX
{
    [SerializeField] private Material blueLightMaterial;
    [SerializeField] private Material redLightMaterial;
    [SerializeField] private Renderer[] renderers;
    
    private bool currentLightIsRed;

    protected override void OnBeatAction()
    {
        foreach (Renderer renderer in renderers)
        {
            // While the flag is false, red is applied, then the flag flips, so the first beat
            // shows red and the next shows blue.
            renderer.sharedMaterial = currentLightIsRed ? blueLightMaterial : redLightMaterial;
        }

        currentLightIsRed = !currentLightIsRed;
    }

    protected override void OnDestroyAction()
    {
        
    }

    protected override void OnStartAction()
    {
        
    }
}
