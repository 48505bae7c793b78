using UnityEngine;

/// <summary>
/// A bar that shows a value between 0 (empty) and 1 (full).
/// </summary>
public abstract class BarBase : MonoBehaviour
{
    public abstract void SetNormalizedValue(float normalizedValue);
}
