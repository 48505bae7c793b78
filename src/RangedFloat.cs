/*
 * Serializable float data holding a chosen min and max pair plus rangeMin and rangeMax bounds.
 */
using UnityEngine;
using System;

[Serializable]
public struct RangedFloat
{
    public float minValue;
    public float maxValue;
    public float rangeMin;
    public float rangeMax;
}
