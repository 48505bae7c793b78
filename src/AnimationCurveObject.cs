/*
 * Exposes an inspector-edited animation curve on a scene object for other components to read.
 */
using UnityEngine;

public class AnimationCurveObject : MonoBehaviour
{
    [SerializeField] AnimationCurve curve;
    public AnimationCurve Curve => curve;
}
