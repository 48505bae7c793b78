/*
 * Exposes a scene's RythmContext as a serialized, read-only property.
 */
using MibeNo.Utility;
using UnityEngine;

public class RythmContextProvider : MonoBehaviour
{
    [field: SerializeField]
    public RythmContext RythmContext { get; private set; }
}
