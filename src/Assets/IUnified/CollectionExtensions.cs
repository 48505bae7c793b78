/*
 * Adds two list helpers: a linear search that returns the index of the first matching element, and
 * a conversion that wraps each interface value in a new container of the given type by setting its
 * Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.IUnified
{
    public static class CollectionExtensions
    {
        public static int FirstIndexWhere<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (predicate(list[i])) return i;
            }

            // Returns -1 when nothing matches, including for an empty list.
            return -1;
        }

        public static List<TContainer> ToContainerList<TContainer, TInterface>(this IEnumerable<TInterface> interfaces) 
            where TContainer : IUnifiedContainer<TInterface>, new()
            where TInterface : class
        {
            // A null source yields null rather than an empty list, because of the null-conditional
            // call.
            return interfaces?.Select(i =>
            {
                TContainer container = new TContainer();
                container.Result = i;
                return container;
            }).ToList();
        }
    }
}
