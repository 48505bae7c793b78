/*
 * Declares an analog input exposing its current two-dimensional value.
 */
using UnityEngine;

namespace InputActionsSystem
{
    public interface IAnalogInput
    {
        Vector2 Value { get; }
    }
}
