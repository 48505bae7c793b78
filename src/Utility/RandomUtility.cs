using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Utility
{
    /// <summary>
    /// Random picks drawn from the engine's random generator, so seeding it repeats them.
    /// </summary>
    public static class RandomUtility
    {
        /// <summary>
        /// A uniformly chosen element; throws on an empty sequence.
        /// </summary>
        public static T RandomElement<T>(this IEnumerable<T> source)
        {
            IReadOnlyList<T> list = source as IReadOnlyList<T> ?? source.ToArray();
            if (list.Count == 0)
            {
                throw new InvalidOperationException("Cannot pick a random element of an empty sequence.");
            }

            return list[Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Picks an element with probability proportional to its weight; elements weighing zero or
        /// less are never picked. Returns default when no element has a positive weight.
        /// </summary>
        public static T RandomElementWeighted<T>(this IReadOnlyList<T> source, Func<T, float> weight)
        {
            float[] weights = source.Select(x => Mathf.Max(0f, weight(x))).ToArray();
            float total = weights.Sum();
            if (total <= 0f)
            {
                return default;
            }

            float roll = Random.value * total;
            int lastPositive = -1;
            for (int i = 0; i < weights.Length; i++)
            {
                if (weights[i] <= 0f)
                {
                    continue;
                }

                lastPositive = i;
                if (roll < weights[i])
                {
                    return source[i];
                }

                roll -= weights[i];
            }

            // Rounding can leave the roll a hair above the last weight.
            return source[lastPositive];
        }

        /// <summary>
        /// A vector whose each component is uniform between the matching components of min and
        /// max.
        /// </summary>
        public static Vector3 GetRandomVectorFromRange(Vector3 min, Vector3 max)
        {
            return new Vector3(Random.Range(min.x, max.x), Random.Range(min.y, max.y), Random.Range(min.z, max.z));
        }
    }
}
