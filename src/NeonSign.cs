/*
 * On each beat, nudges the material's _UVOffset by 0.1. OnStartAction first sets _UVScrollSpeed to
 * 0, so the texture steps with the beat.
 */
using UnityEngine;

public class NeonSign : BeatBasedFX
{
    [SerializeField]
    private MeshRenderer meshRenderer;

    protected override void OnBeatAction()
    { 
        meshRenderer.material.SetFloat("_UVOffset", meshRenderer.material.GetFloat("_UVOffset") + 0.1f);
    }

    protected override void OnStartAction()
    {
        meshRenderer.material.SetFloat("_UVScrollSpeed", 0f);
    }

    protected override void OnDestroyAction()
    {

    }
}
