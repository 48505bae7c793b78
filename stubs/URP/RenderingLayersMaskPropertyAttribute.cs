// Stand-in for UnityEngine.RenderingLayersMaskPropertyAttribute (Unity render pipelines): marks an
// int field as a rendering layer mask for the inspector.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class RenderingLayersMaskPropertyAttribute : PropertyAttribute
    {
    }
}
