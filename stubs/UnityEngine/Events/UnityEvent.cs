// Stand-in for UnityEngine.Events (Unity engine): UnityEvent and UnityAction. Listeners added at
// run time are called on Invoke; the inspector's persistent listeners don't exist here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
    }

    [Serializable]
    public abstract class UnityEventBase<TAction> : UnityEventBase where TAction : Delegate
    {
        [NonSerialized]
        private List<TAction> listeners = new List<TAction>();

        private List<TAction> Listeners => listeners ??= new List<TAction>();

        public void AddListener(TAction call) => Listeners.Add(call);

        public void RemoveListener(TAction call) => Listeners.Remove(call);

        public override void RemoveAllListeners() => Listeners.Clear();

        // Listeners added or removed while the event runs take effect from the next Invoke.
        protected void InvokeAll(Action<TAction> call)
        {
            foreach (var listener in Listeners.ToArray())
            {
                try
                {
                    call(listener);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke() => InvokeAll(l => l());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) => InvokeAll(l => l(arg0));
    }
}
