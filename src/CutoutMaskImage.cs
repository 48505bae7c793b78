using UnityEngine;
using UnityEngine.UI;

public class CutoutMaskImage : Image
{
    public override Material materialForRendering
    {
        get
        {
            // Creates a new material on every access, with the stencil test inverted so the image
            // draws only outside the mask.
            var material = new Material(base.materialForRendering);
            material.SetInt("_StencilComp", (int) UnityEngine.Rendering.CompareFunction.NotEqual);
            return material;
        }
    }
}
