// Stand-in for the collection extensions of Unity.VisualScripting (Visual Scripting package): add
// a sequence to any collection, one item at a time.
using System.Collections.Generic;

namespace Unity.VisualScripting
{
    public static class LinqUtility
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
