// Stand-in for UnityEngine.Events (Unity engine): UnityEvent and UnityAction. Invoke calls the
// persistent listeners (the ones a scene sets up; here the host's scene adds them with
// AddPersistentListener), then the listeners added at run time. A persistent listener is serialized
// as its target object and method name, so a copy made by Instantiate calls the method on the copy
// of its target; one whose target is destroyed is skipped.
using System;
using System.Collections.Generic;
using System.Linq;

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
        [SerializeField]
        private List<PersistentCall> persistentCalls = new List<PersistentCall>();

        [NonSerialized]
        private List<TAction> listeners = new List<TAction>();

        private List<TAction> Listeners => listeners ??= new List<TAction>();

        public void AddListener(TAction call) => Listeners.Add(call);

        // For the host's scene, as the inspector's event wiring: call is a method of an engine object.
        public void AddPersistentListener(TAction call)
        {
            persistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });
        }

        public void RemoveListener(TAction call) => Listeners.Remove(call);

        public override void RemoveAllListeners() => Listeners.Clear();

        // Listeners added or removed while the event runs take effect from the next Invoke.
        protected void InvokeAll(Action<TAction> call)
        {
            foreach (var listener in PersistentListeners().Concat(Listeners).ToArray())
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

        private IEnumerable<TAction> PersistentListeners()
        {
            var parameters = typeof(TAction).GetMethod("Invoke").GetParameters().Select(p => p.ParameterType).ToArray();
            foreach (var call in persistentCalls)
            {
                var method = call.target == null ? null : call.target.GetType().GetMethod(call.methodName, parameters);
                if (method != null)
                {
                    yield return (TAction)Delegate.CreateDelegate(typeof(TAction), call.target, method);
                }
            }
        }
    }

    [Serializable]
    internal class PersistentCall
    {
        [SerializeField]
        internal Object target;

        [SerializeField]
        internal string methodName;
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
