using UnityEngine;
using UnityEngine.UI;

public class CutoutMaskImage : Image
{
    private Material cutoutSource;
    private Material cutoutMaterial;

    public override Material materialForRendering
    {
        get
        {
            // Copies the base material only when it changes, with the stencil test inverted so the
            // image draws only outside the mask; the copy it replaces is destroyed.
            Material baseMaterial = base.materialForRendering;
            if (cutoutSource != baseMaterial)
            {
                Destroy(cutoutMaterial);
                cutoutSource = baseMaterial;
                cutoutMaterial = new Material(baseMaterial);
                cutoutMaterial.SetInt("_StencilComp", (int) UnityEngine.Rendering.CompareFunction.NotEqual);
            }
            return cutoutMaterial;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Destroy(cutoutMaterial);
    }
}
