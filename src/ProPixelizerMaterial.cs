using UnityEngine;

/// <summary>
/// Wraps a material that uses a ProPixelizer shader and reads and writes the shader's properties
/// (colour, albedo texture, emission, outline colour and ID, ambient light, overlay and flash) by
/// name. It changes the material it was given, so wrapping a shared material changes every
/// renderer that uses it.
/// </summary>
public class ProPixelizerMaterial
{
    private const string ShaderNamePrefix = "ProPixelizer";

    private const string ColorProperty = "_BaseColor";
    private const string AlbedoProperty = "_Albedo";
    private const string EmissionColorProperty = "_EmissionColor";
    private const string OutlineColorProperty = "_OutlineColor";
    private const string OutlineIDProperty = "_ID";
    private const string AmbientLightProperty = "_AmbientLight";
    private const string OverlayColorProperty = "_OverlayColor";
    private const string FlashAmountProperty = "_FlashAmount";

    public Material Material { get; }

    public ProPixelizerMaterial(Material material)
    {
        Material = material;
    }

    /// <summary>
    /// True when the material uses one of the ProPixelizer shaders; false for a missing material.
    /// </summary>
    public bool IsProPixelizer()
    {
        return Material != null && Material.shader != null && Material.shader.name.StartsWith(ShaderNamePrefix);
    }

    public Color GetColor()
    {
        return Material.GetColor(ColorProperty);
    }

    public void SetColor(Color color)
    {
        Material.SetColor(ColorProperty, color);
    }

    /// <summary>
    /// The albedo texture, or null when it is not a Texture2D.
    /// </summary>
    public Texture2D GetTexture()
    {
        return Material.GetTexture(AlbedoProperty) as Texture2D;
    }

    public Color GetEmissionColor()
    {
        return Material.GetColor(EmissionColorProperty);
    }

    public void SetEmissionColor(Color color)
    {
        Material.SetColor(EmissionColorProperty, color);
    }

    public Color GetOutlineColor()
    {
        return Material.GetColor(OutlineColorProperty);
    }

    public void SetOutlineColor(Color color)
    {
        Material.SetColor(OutlineColorProperty, color);
    }

    /// <summary>
    /// Objects drawn with the same ID share one outline; the shader reads the ID as a float.
    /// </summary>
    public void SetOutlineID(byte id)
    {
        Material.SetFloat(OutlineIDProperty, id);
    }

    public Color GetAmbientLight()
    {
        return Material.GetColor(AmbientLightProperty);
    }

    public void SetAmientLight(Color ambientLight)
    {
        Material.SetColor(AmbientLightProperty, ambientLight);
    }

    /// <summary>
    /// Colour laid over the lit surface, weighted by its alpha; clear shows the surface as it is.
    /// </summary>
    public void SetOverlayColor(Color color)
    {
        Material.SetColor(OverlayColorProperty, color);
    }

    /// <summary>
    /// Strength of the white hit flash, from 0 (none) to 1 (full).
    /// </summary>
    public void SetFlashAmount(float amount)
    {
        Material.SetFloat(FlashAmountProperty, amount);
    }

    /// <summary>
    /// Alpha of the base colour, which the shader dithers; 0 hides the surface.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        Material.SetColor(ColorProperty, GetColor().WithA(alpha));
    }
}
