// Stand-in for UnityEngine.MonoBehaviour (Unity engine): the script messages (Awake, OnEnable,
// Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy) and coroutines.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Update, LateUpdate and FixedUpdate are looked up once per instance through Messages.Find, on
    /// the first per-frame call, and kept only when they take no parameters and return void, so a
    /// method with another signature is never called here; an exception from one is logged with
    /// Debug.LogException and the frame goes on.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal int executionOrder;
        private Action update;
        private Action lateUpdate;
        private Action fixedUpdate;
        private bool messagesBound;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (isDestroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                Coroutines.Stop(this, routine, null);
            }
        }

        internal override void OnAwake()
        {
            EngineLoop.RegisterBehaviour(this);
            Messages.Send(this, "Awake");
        }

        internal override void OnBecameEnabled() => Messages.Send(this, "OnEnable");

        internal override void OnBecameDisabled() => Messages.Send(this, "OnDisable");

        internal override void OnHierarchyDeactivated()
        {
            base.OnHierarchyDeactivated();
            Coroutines.StopAll(this);
        }

        internal override void OnDestroying(bool wasActive)
        {
            base.OnDestroying(wasActive);
            Coroutines.StopAll(this);
            if (awoken)
            {
                Messages.Send(this, "OnDestroy");
            }
        }

        internal override void DestroyComponent(bool wasActive)
        {
            base.DestroyComponent(wasActive);
            EngineLoop.UnregisterBehaviour(this);
        }

        internal void CallStart()
        {
            started = true;
            Messages.Send(this, "Start");
        }

        internal void CallUpdate() => Call(ref update, "Update");

        internal void CallLateUpdate() => Call(ref lateUpdate, "LateUpdate");

        internal void CallFixedUpdate() => Call(ref fixedUpdate, "FixedUpdate");

        private void Call(ref Action message, string methodName)
        {
            if (!messagesBound)
            {
                messagesBound = true;
                update = Bind("Update");
                lateUpdate = Bind("LateUpdate");
                fixedUpdate = Bind("FixedUpdate");
            }
            if (message == null)
            {
                return;
            }
            try
            {
                message();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private Action Bind(string methodName)
        {
            MethodInfo method = Messages.Find(GetType(), methodName);
            if (method == null || method.GetParameters().Length != 0 || method.ReturnType != typeof(void))
            {
                return null;
            }
            return (Action)Delegate.CreateDelegate(typeof(Action), this, method);
        }
    }
}
