// Stand-in for UnityEngine.InputSystem.Utilities.ReadOnlyArray<T> (Input System package): a read-only
// view of an array, as the package hands out its bindings and devices.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    public readonly struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        private readonly TValue[] array;

        public ReadOnlyArray(TValue[] array)
        {
            this.array = array;
        }

        public int Count => array?.Length ?? 0;

        public TValue this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return array[index];
            }
        }

        // Index of the first element the predicate accepts, or -1.
        public int IndexOf(Predicate<TValue> predicate)
        {
            for (var i = 0; i < Count; i++)
            {
                if (predicate(array[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
            {
                yield return array[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
