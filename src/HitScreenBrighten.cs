/*
 * Flashes the screen brighter on a hit by tweening post-exposure on the main camera's volume
 * ColorAdjustments up by power and back. Awake finds or adds that override and enables only its
 * post-exposure. Empty hit lists do nothing.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class HitScreenBrighten : MonoBehaviour, IAttackHitResult
{
    [SerializeField]
    private float power = 0.1f;
    [SerializeField]
    private float duration = 0.1f;

    private ColorAdjustments colorAdjustments;
    private Tween brightenTween;

    private void Awake()
    {
        var volumeProfile = Camera.main.GetComponent<Volume>().profile;
        volumeProfile.TryGet(out colorAdjustments);
        if (colorAdjustments == null)
        {
            // Added with overrides off, so only post-exposure, enabled next, takes effect and the
            // other adjustments stay inactive.
            colorAdjustments = volumeProfile.Add<ColorAdjustments>(overrides: false);
        }
        colorAdjustments.postExposure.overrideState = true;
    }

    public void OnHitResult(IReadOnlyList<TargetHit> targetHits, bool useHitFX)
    {
        if(targetHits.Count == 0)
        {
            return;
        }

        if (brightenTween != null && brightenTween.IsActive())
        {
            // Killing the running tween fires its OnKill restore before the current exposure is
            // read below, so rapid hits start from the unbrightened value instead of stacking.
            brightenTween.Kill();
        }

        float originalValue = colorAdjustments.postExposure.value;
        // Example: exposure 0, power 0.1 and duration 0.1 rise to 0.1 over 0.05 s, then Yoyo
        // returns to 0 over another 0.05 s. The captured original is restored if the tween is
        // killed.
        brightenTween = DOVirtual.Float(originalValue, originalValue + power, duration / 2f, val =>
        {
            colorAdjustments.postExposure.value = val;
        }).SetLoops(2, LoopType.Yoyo).OnKill(() =>
        {
            colorAdjustments.postExposure.value = originalValue;
        });
    }
}
