/*
 * Flashes a lane's plane and edge particles to warning colours and tweens them back to their
 * originals over a given time. Awake wraps the first edge's particle material, gives the second
 * edge the same material so both change together, takes the plane's material, and records the
 * starting colours. ShowWarning kills any tweens still running before snapping to the warning
 * colours, so each warning restarts from full warning colour. Tracked tweens are also killed on
 * destroy.
 */
using UnityEngine;
using DG.Tweening;

public class VehicleLaneVisuals : MonoBehaviour
{
    [SerializeField] private ParticleSystem[] edges;
    [SerializeField] private MeshRenderer plane;
    [SerializeField] private Color edgesWarningColor;
    [SerializeField] private Color planeWarningColor;

    private Color edgesOriginalColor;
    private Color[] planeOriginalColors;
    private ProPixelizerMaterial edgesMat;
    private Material planeMat;

    private TweenTracker colorTweensTracker = new TweenTracker();

    private void Awake()
    {
        // Only edges 0 and 1 are used, so the array needs at least two entries.
        edgesMat = new ProPixelizerMaterial(edges[0].GetComponent<ParticleSystemRenderer>().material);
        edges[1].GetComponent<ParticleSystemRenderer>().material = edgesMat.Material;
        // Renderer.material gives this renderer its own material instance, so colour changes don't
        // reach other renderers sharing the asset.
        planeMat = plane.material;

        edgesOriginalColor = edgesMat.GetColor();
        planeOriginalColors = new Color[] { planeMat.GetColor("_Color1"), planeMat.GetColor("_Color2") };
    }

    private void OnDestroy()
    {
        colorTweensTracker.KillTrackedTweens(complete: false);
    }

    public void ShowWarning(float duration)
    {
        colorTweensTracker.KillTrackedTweens(complete: false);

        planeMat.SetColor("_Color1", planeWarningColor);
        planeMat.SetColor("_Color2", planeWarningColor);
        Tween planeColor1Tween = planeMat.DOColor(planeOriginalColors[0], "_Color1", duration);
        Tween planeColor2Tween = planeMat.DOColor(planeOriginalColors[1], "_Color2", duration);
        colorTweensTracker.Register(planeColor1Tween, planeColor2Tween);

        edgesMat.SetColor(edgesWarningColor);
        // Tweens the edge colour back to the recorded original through the wrapper's getter and
        // setter.
        Tween edgesColorTween = DOTween.To(edgesMat.GetColor, edgesMat.SetColor, edgesOriginalColor, duration);
        colorTweensTracker.Register(edgesColorTween);
    }
}
