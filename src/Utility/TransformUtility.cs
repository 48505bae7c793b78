using System.Collections.Generic;
using UnityEngine;

namespace Utility
{
    public static class TransformUtility
    {
        /// <summary>
        /// Sets the layer of the object and of every object below it.
        /// </summary>
        public static void ChangeLayerRecursively(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                ChangeLayerRecursively(child.gameObject, layer);
            }
        }

        /// <summary>
        /// Makes each transform take the other's place in the hierarchy: parent and sibling index.
        /// </summary>
        public static void SwapHierarchyPositions(Transform first, Transform second)
        {
            Transform firstParent = first.parent;
            int firstIndex = first.GetSiblingIndex();
            Transform secondParent = second.parent;
            int secondIndex = second.GetSiblingIndex();

            if (firstParent == secondParent)
            {
                // The later one is moved first, so placing it does not shift the earlier index.
                if (firstIndex < secondIndex)
                {
                    second.SetSiblingIndex(firstIndex);
                    first.SetSiblingIndex(secondIndex);
                }
                else
                {
                    first.SetSiblingIndex(secondIndex);
                    second.SetSiblingIndex(firstIndex);
                }

                return;
            }

            first.SetParent(secondParent, false);
            first.SetSiblingIndex(secondIndex);
            second.SetParent(firstParent, false);
            second.SetSiblingIndex(firstIndex);
        }

        /// <summary>
        /// For each direct child in order, the first T found on it or below it; children without
        /// one are skipped.
        /// </summary>
        public static T[] GetFirstComponentPerChild<T>(this GameObject gameObject, bool includeInactive)
        {
            var result = new List<T>();
            foreach (Transform child in gameObject.transform)
            {
                if (!includeInactive && !child.gameObject.activeInHierarchy)
                {
                    continue;
                }

                T component = child.GetComponentInChildren<T>(includeInactive);
                if (component != null)
                {
                    result.Add(component);
                }
            }

            return result.ToArray();
        }
    }
}
