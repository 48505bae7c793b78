using System;
using System.Collections.Generic;
using System.Linq;

namespace Utility
{
    /// <summary>
    /// Collection helpers the game uses where the engine's .NET profile has no LINQ equivalent:
    /// picking by key, neighbours in a sequence, single-item exclusion, set ranges and spread.
    /// </summary>
    public static class CollectionsUtility
    {
        /// <summary>
        /// The element with the largest key; the first one wins a tie. An empty sequence gives
        /// default, so callers can test the result for null.
        /// </summary>
        public static T MaxBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return PickBy(source, keySelector, 1);
        }

        /// <summary>
        /// The element with the smallest key; the first one wins a tie. An empty sequence gives
        /// default, so callers can test the result for null.
        /// </summary>
        public static T MinBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return PickBy(source, keySelector, -1);
        }

        private static T PickBy<T, TKey>(IEnumerable<T> source, Func<T, TKey> keySelector, int wantedSign)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;
            T best = default;
            TKey bestKey = default;
            bool any = false;

            foreach (T item in source)
            {
                TKey key = keySelector(item);
                if (!any || Math.Sign(comparer.Compare(key, bestKey)) == wantedSign)
                {
                    best = item;
                    bestKey = key;
                    any = true;
                }
            }

            return best;
        }

        /// <summary>
        /// True when no element matches; an empty sequence gives true.
        /// </summary>
        public static bool None<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return !source.Any(predicate);
        }

        /// <summary>
        /// True for a null sequence or one with no element.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// Keeps the first element of each key, in the original order.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (T item in source)
            {
                if (seenKeys.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Every element except those equal to the given one. Unlike LINQ's Except, duplicates
        /// of the other elements are kept.
        /// </summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> source, T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            return source.Where(x => !comparer.Equals(x, item));
        }

        /// <summary>
        /// The element after the first occurrence of item, or default after the last one. An item
        /// that is not in the sequence (null, for example) counts as standing before the first
        /// element, so the first element is returned.
        /// </summary>
        public static T GetNextItem<T>(this IEnumerable<T> source, T item)
        {
            IReadOnlyList<T> list = AsList(source);
            int index = IndexOf(list, item);
            return index + 1 < list.Count ? list[index + 1] : default;
        }

        /// <summary>
        /// As GetNextItem, but the last element is followed by the first. An empty sequence gives
        /// default.
        /// </summary>
        public static T GetNextItemLooped<T>(this IEnumerable<T> source, T item)
        {
            IReadOnlyList<T> list = AsList(source);
            if (list.Count == 0)
            {
                return default;
            }

            int index = IndexOf(list, item);
            return list[(index + 1) % list.Count];
        }

        /// <summary>
        /// The element before the first occurrence of item, or default before the first one. An
        /// item that is not in the sequence counts as standing after the last element, so the
        /// last element is returned.
        /// </summary>
        public static T GetPreviousItem<T>(this IEnumerable<T> source, T item)
        {
            IReadOnlyList<T> list = AsList(source);
            int index = IndexOfOrCount(list, item);
            return index - 1 >= 0 ? list[index - 1] : default;
        }

        /// <summary>
        /// As GetPreviousItem, but the first element is preceded by the last. An empty sequence
        /// gives default.
        /// </summary>
        public static T GetPreviousItemLooped<T>(this IEnumerable<T> source, T item)
        {
            IReadOnlyList<T> list = AsList(source);
            if (list.Count == 0)
            {
                return default;
            }

            int index = IndexOfOrCount(list, item);
            return list[(index - 1 + list.Count) % list.Count];
        }

        /// <summary>
        /// Adds every element of items; for a set, ones already present are skipped.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Removes one occurrence of every element of items; ones not present are ignored.
        /// </summary>
        public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Remove(item);
            }
        }

        /// <summary>
        /// Population standard deviation (divides by the count), the same measure TimingsDebug
        /// uses; a single value gives 0 and an empty sequence gives 0.
        /// </summary>
        public static float StandardDeviation(this IEnumerable<float> values)
        {
            float[] array = values.ToArray();
            if (array.Length == 0)
            {
                return 0;
            }

            double mean = array.Average();
            double sumOfSquares = 0;
            foreach (float value in array)
            {
                sumOfSquares += (value - mean) * (value - mean);
            }

            return (float)Math.Sqrt(sumOfSquares / array.Length);
        }

        private static IReadOnlyList<T> AsList<T>(IEnumerable<T> source)
        {
            return source as IReadOnlyList<T> ?? source.ToArray();
        }

        private static int IndexOf<T>(IReadOnlyList<T> list, T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < list.Count; i++)
            {
                if (comparer.Equals(list[i], item))
                {
                    return i;
                }
            }

            return -1;
        }

        private static int IndexOfOrCount<T>(IReadOnlyList<T> list, T item)
        {
            int index = IndexOf(list, item);
            return index >= 0 ? index : list.Count;
        }
    }
}
