/*
 * Enumerates navigation axes: vertical or horizontal.
 */
using UnityEngine;

public enum NavigationAxis
{
    Vertical,
    Horizontal
}
