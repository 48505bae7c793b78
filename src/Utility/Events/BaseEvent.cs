using System;
using UnityEngine;

namespace Utility.Events
{
    /// <summary>
    /// An event kept as an asset, so objects that don't know each other can share it: whoever
    /// holds the asset raises it, and every listener subscribed at that moment receives the value.
    /// </summary>
    public abstract class BaseEvent<T> : ScriptableObject
    {
        public event Action<T> OnEventRaised;

        public void RaiseEvent(T value)
        {
            OnEventRaised?.Invoke(value);
        }
    }
}
