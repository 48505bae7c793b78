/*
 * Lets a Unity-serialized object field stand in for an interface reference, and presents a list of
 * such containers as a plain list of the interface. The container casts lazily and keeps the
 * serialized field in step when set. The list wrapper calls its getter on every operation, so it
 * always works on the current list, wrapping new items in fresh containers and unwrapping on read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.IUnified
{
    [Serializable]
    public abstract class IUnifiedContainer<TResult> : IUnifiedContainerBase.IUnifiedContainerBase
        where TResult : class
    {
        private TResult _result;
        public TResult Result
        {
            // Caches only a successful cast: if ObjectField is not a TResult this returns null and
            // tries the cast again on the next read.
            get => _result ?? (_result = ObjectField as TResult);
            set
            {
                _result = value;
                // A result that is not a Unity object sets ObjectField to null while _result still
                // holds it.
                ObjectField = _result as UnityEngine.Object;
            }
        }

        /// <summary>
        /// Uses Unity's object truth test, so a destroyed object counts as missing and the field is
        /// refilled from _result.
        /// </summary>
        public UnityEngine.Object Object => ObjectField ? ObjectField : ObjectField = _result as UnityEngine.Object;
    }

    public class IUnifiedContainers<TContainer, TInterface> : IList<TInterface> 
        where TContainer : IUnifiedContainer<TInterface>,
        new()
        where TInterface : class
    {
        private readonly Func<IList<TContainer>> _getList;

        public IUnifiedContainers(Func<IList<TContainer>> getList)
        {
            _getList = getList;
        }

        public int Count => _getList().Count;
        public bool IsReadOnly => _getList().IsReadOnly;

        public IEnumerator<TInterface> GetEnumerator() => _getList().Select(c => c?.Result).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Add(TInterface item) => _getList().Add(new TContainer { Result = item });
        public void Clear() => _getList().Clear();
        public bool Contains(TInterface item) => IndexOf(_getList(), item) >= 0;

        public void CopyTo(TInterface[] array, int arrayIndex)
        {
            var list = _getList().Select(c => c?.Result).ToList();
            // Unwraps into a temporary list first; null containers become null entries in the
            // array.
            System.Array.Copy(list.ToArray(), 0, array, arrayIndex, list.Count);
        }

        public bool Remove(TInterface item)
        {
            IList<TContainer> list = _getList();
            int index = IndexOf(list, item);
            if (index < 0)
                return false;
            list.RemoveAt(index);
            return true;
        }

        public int IndexOf(TInterface item) => IndexOf(_getList(), item);
        public void Insert(int index, TInterface item) => _getList().Insert(index, new TContainer { Result = item });
        public void RemoveAt(int index) => _getList().RemoveAt(index);

        public TInterface this[int index]
        {
            get => _getList()[index]?.Result;
            set => _getList()[index] = new TContainer { Result = value };
        }

        /// <summary>
        /// A non-null item matches the first container whose Result is == to it; a null item
        /// matches the first null container or container with a null Result, e.g. in [c1, null]
        /// with c1.Result set, searching null gives 1.
        /// </summary>
        private static int IndexOf(IList<TContainer> list, TInterface item) => list.FirstIndexWhere(c => !ReferenceEquals(null, item) ? c != null && c.Result == item : c == null || c.Result == null);
    }
}
