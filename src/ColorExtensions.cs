using UnityEngine;

public static class ColorExtensions
{
    /// <summary>
    /// The same colour with its alpha replaced.
    /// </summary>
    public static Color WithA(this Color color, float a)
    {
        return new Color(color.r, color.g, color.b, a);
    }
}
