using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Effects on the ProPixelizer materials of a model: fades, hit flashes, overlay colour and
/// outline colour, flash and ID. Renderers with at least one ProPixelizer material get their own
/// material copies, so the effects touch only this model; renderers without one are left alone.
/// Dispose kills the running effects and destroys the copies, so it belongs with the model's end.
/// </summary>
public class ProPixelizerFX : IDisposable
{
    private readonly Dictionary<Renderer, ProPixelizerMaterial[]> materialsByRenderer = new Dictionary<Renderer, ProPixelizerMaterial[]>();
    private readonly List<Material> instancedMaterials = new List<Material>();

    private float visibility = 1f;
    private float flashAmount;
    private Color outlineColor;

    private Tween fadeTween;
    private Tween flashTween;
    private Tween outlineFlashTween;

    /// <summary>
    /// Every ProPixelizer material found, renderer by renderer.
    /// </summary>
    public ProPixelizerMaterial[] Materials { get; }

    /// <summary>
    /// Every skinned mesh renderer of the model, whatever its materials.
    /// </summary>
    public IReadOnlyList<SkinnedMeshRenderer> SkinnedMeshRenderers { get; }

    /// <summary>
    /// Uses the renderers of the object and all its children, inactive ones included.
    /// </summary>
    public ProPixelizerFX(GameObject model) : this(model.GetComponentsInChildren<Renderer>(true))
    {
    }

    public ProPixelizerFX(IEnumerable<Renderer> renderers)
    {
        var rendererList = renderers.Where(x => x != null).Distinct().ToList();

        foreach (var renderer in rendererList)
        {
            // Only renderers that draw with ProPixelizer get copies; reading .materials copies all
            // of a renderer's materials.
            if (!renderer.sharedMaterials.Any(x => new ProPixelizerMaterial(x).IsProPixelizer()))
            {
                continue;
            }

            var rendererMaterials = renderer.materials;
            instancedMaterials.AddRange(rendererMaterials.Where(x => x != null));
            materialsByRenderer[renderer] = rendererMaterials
                .Select(x => new ProPixelizerMaterial(x))
                .Where(x => x.IsProPixelizer())
                .ToArray();
        }

        Materials = materialsByRenderer.Values.SelectMany(x => x).ToArray();
        SkinnedMeshRenderers = rendererList.OfType<SkinnedMeshRenderer>().ToList();
        outlineColor = Materials.Length > 0 ? Materials[0].GetOutlineColor() : Color.clear;
    }

    /// <summary>
    /// False, with null materials, for a renderer that is not part of the model or has no
    /// ProPixelizer material.
    /// </summary>
    public bool TryGetMaterials(Renderer renderer, out ProPixelizerMaterial[] materials)
    {
        if (renderer != null && materialsByRenderer.TryGetValue(renderer, out materials))
        {
            return true;
        }

        materials = null;
        return false;
    }

    /// <summary>
    /// Fades the model in to full opacity, from wherever the previous fade left it.
    /// </summary>
    public void FadeIn(float duration)
    {
        FadeTo(1f, duration);
    }

    /// <summary>
    /// Fades the model out to nothing; a duration of 0 hides it at once.
    /// </summary>
    public void FadeOut(float duration)
    {
        FadeTo(0f, duration);
    }

    /// <summary>
    /// Hides the model at once and stops any fade.
    /// </summary>
    public void MakeInvisible()
    {
        FadeTo(0f, 0f);
    }

    /// <summary>
    /// Jumps to a flash of the given strength and lets it die out over the duration.
    /// </summary>
    public void FlashSharp(float intensity, float duration)
    {
        flashTween.Kill();
        SetFlashAmount(intensity);

        if (duration <= 0f)
        {
            SetFlashAmount(0f);
            return;
        }

        flashTween = DOTween.To(() => flashAmount, SetFlashAmount, 0f, duration).SetEase(Ease.OutQuad);
    }

    public void SetOverlayColor(Color color)
    {
        foreach (var material in Materials)
        {
            material.SetOverlayColor(color);
        }
    }

    /// <summary>
    /// Sets the outline colour of every material. A running outline flash is not stopped and keeps
    /// writing its own colour.
    /// </summary>
    public void SetOutlineColor(Color color)
    {
        outlineColor = color;

        foreach (var material in Materials)
        {
            material.SetOutlineColor(color);
        }
    }

    public void SetOutlineID(byte id)
    {
        foreach (var material in Materials)
        {
            material.SetOutlineID(id);
        }
    }

    /// <summary>
    /// One flash: the outline jumps to flashColor and returns linearly to targetColor over the
    /// duration. A new flash replaces the running one.
    /// </summary>
    public void FlashOutline(Color flashColor, Color targetColor, float duration)
    {
        StopOutlineFlash();
        SetOutlineColor(flashColor);

        if (duration <= 0f)
        {
            SetOutlineColor(targetColor);
            return;
        }

        outlineFlashTween = DOTween.To(() => outlineColor, SetOutlineColor, targetColor, duration).SetEase(Ease.Linear);
    }

    /// <summary>
    /// Leaves the outline at the colour the flash had reached.
    /// </summary>
    public void StopOutlineFlash()
    {
        outlineFlashTween.Kill();
        outlineFlashTween = null;
    }

    public void Dispose()
    {
        fadeTween.Kill();
        flashTween.Kill();
        outlineFlashTween.Kill();

        foreach (var material in instancedMaterials)
        {
            if (material != null)
            {
                UnityEngine.Object.Destroy(material);
            }
        }

        instancedMaterials.Clear();
    }

    private void FadeTo(float targetVisibility, float duration)
    {
        fadeTween.Kill();
        fadeTween = null;

        if (duration <= 0f)
        {
            SetVisibility(targetVisibility);
            return;
        }

        fadeTween = DOTween.To(() => visibility, SetVisibility, targetVisibility, duration).SetEase(Ease.OutQuad);
    }

    private void SetVisibility(float value)
    {
        visibility = value;

        foreach (var material in Materials)
        {
            material.SetAlpha(value);
        }
    }

    private void SetFlashAmount(float value)
    {
        flashAmount = value;

        foreach (var material in Materials)
        {
            material.SetFlashAmount(value);
        }
    }
}
