/*
 * Asset holding the HDR flash and dim colors, alpha included, for the map edge neon.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SO/Map edge neon config")]
public class MapEdgeNeonConfig : ScriptableObject
{
    [field: SerializeField, ColorUsage(true, true)] public Color FlashColor { get; private set; }
    [field: SerializeField, ColorUsage(true, true)] public Color DimColor { get; private set; }
}
