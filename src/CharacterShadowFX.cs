/*
 * Fades a URP decal shadow in and out with DOTween, returning to the fade factor the projector had
 * when this wrapper was built.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Rendering.Universal;

public class CharacterShadowFX
{
    private float originalShadowDecalOpacity;
    private DecalProjector shadowProjector;

    public CharacterShadowFX(DecalProjector shadowProjector)
    {
        this.shadowProjector = shadowProjector;
        originalShadowDecalOpacity = shadowProjector.fadeFactor;
    }

    public void FadeIn(float duration)
    {
        // Killing running tweens first keeps a fade in and a fade out from fighting over
        // fadeFactor.
        shadowProjector.DOKill();
        shadowProjector.DoFade(originalShadowDecalOpacity, duration).SetEase(Ease.OutQuad);
    }
    public void FadeOut(float duration)
    {
        shadowProjector.DOKill();
        shadowProjector.DoFade(0, duration).SetEase(Ease.OutQuad);
    }

    public void HideInstant()
    {
        shadowProjector.fadeFactor = 0;
    }
}
