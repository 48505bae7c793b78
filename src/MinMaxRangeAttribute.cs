using UnityEngine;
using System;

/// <summary>
/// Limits a RangedFloat field to min..max; the inspector shows it as a two-handled slider.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class MinMaxRangeAttribute : PropertyAttribute
{
    public float Min { get; }
    public float Max { get; }

    public MinMaxRangeAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}
