using UnityEngine;

namespace MibeNo.Utility
{
    public static class LayerMaskUtils
    {
        /// <summary>
        /// True when the mask includes the layer with the given index, e.g. mask 0b1000 contains
        /// layer 3.
        /// </summary>
        public static bool ContainsLayer(this LayerMask layerMask, int layer)
        {
            return (layerMask.value & (1 << layer)) != 0;
        }
    }
}
