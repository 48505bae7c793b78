// Stand-in for UnityEngine.LayerMask (Unity engine): a layer bit mask and the layer names: the
// built-in ones, and the project's own (8 to 31) that its layer settings name, given here by the
// host's scene with SetLayerName.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] LayerNames = new string[32];

        static LayerMask()
        {
            new[] { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" }.CopyTo(LayerNames, 0);
        }

        public static void SetLayerName(int layer, string layerName) => LayerNames[layer] = layerName;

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
