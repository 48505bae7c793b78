/*
 * On each beat from BeatBasedFX, moves along the bottom row of colorSwatch by swatchTravelSpeed,
 * wrapping at 1, and tints the floor with the sampled color and an emission with half the green.
 */
using UnityEngine;

public class DanceFloor : BeatBasedFX
{
    [SerializeField] private MeshRenderer meshRenderer;
    [SerializeField] private Texture2D colorSwatch;

    [SerializeField] private float swatchTravelSpeed = 0.1f;
    
    ProPixelizerMaterial material;
    
    private float swatchUV;
    
    private void Awake()
    {
        // Renderer.material gives this renderer its own material instance, so other floors are not
        // tinted.
        material = new ProPixelizerMaterial(meshRenderer.material);
    }
    
    protected override void OnBeatAction()
    {
        // With 0.1 per beat: 0.8, 0.9, then about 1.0 wraps to about 0 (floating-point sums may
        // land just below 1).
        swatchUV = (swatchUV + swatchTravelSpeed) % 1;

        // The rounded x can equal the width; GetPixel then clamps or repeats according to the
        // texture's wrap mode.
        var color = colorSwatch.GetPixel(Mathf.RoundToInt(swatchUV * colorSwatch.width), 0);

        material.SetColor(color);
        material.SetEmissionColor(new Color(color.r, color.g / 2, color.b));
    }

    protected override void OnStartAction()
    {
    }

    protected override void OnDestroyAction()
    {
    }
}
