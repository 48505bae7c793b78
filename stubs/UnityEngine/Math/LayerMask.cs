// Stand-in for UnityEngine.LayerMask (Unity engine): a layer bit mask and the built-in layer names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] LayerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI"
        };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        public static int NameToLayer(string layerName)
        {
            if (layerName == null)
            {
                return -1;
            }
            return Array.IndexOf(LayerNames, layerName);
        }
    }
}
