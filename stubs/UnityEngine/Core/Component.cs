// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity engine): a component's link
// to its game object, the component queries, and the enabled state with OnEnable/OnDisable.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        private GameObject owner;
        internal bool awoken;
        private bool destroyMessagesSent;

        internal static Component Create(Type type, GameObject owner)
        {
            if (type.IsAbstract)
            {
                throw new ArgumentException($"Can't add component '{type.Name}' because it is abstract.");
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.owner = owner;
            SerializedFields.Initialize(component);
            return component;
        }

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        public override string name
        {
            get => owner.name;
            set => owner.name = value;
        }

        public bool CompareTag(string tag) => owner.CompareTag(tag);

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);

        public T[] GetComponentsInParent<T>(bool includeInactive) => owner.GetComponentsInParent<T>(includeInactive);

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            owner.BroadcastMessage(methodName, parameter, options);
        }

        internal void SetOwner(GameObject gameObject)
        {
            owner = gameObject;
        }

        internal virtual void OnHierarchyActivated()
        {
        }

        internal virtual void OnHierarchyDeactivated()
        {
        }

        /// <summary>
        /// Sends, once, the messages a component gets as it is destroyed (OnDisable, OnDestroy). As
        /// in the engine they come before it is gone: while they run, the component and the rest of
        /// its game object still exist.
        /// </summary>
        internal void SendDestroyMessages(bool wasActive)
        {
            if (!destroyMessagesSent)
            {
                destroyMessagesSent = true;
                OnDestroying(wasActive);
            }
        }

        internal virtual void OnDestroying(bool wasActive)
        {
        }

        internal virtual void DestroyComponent(bool wasActive)
        {
            SendDestroyMessages(wasActive);
            base.DestroyNow();
        }

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            if (this is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead.");
                return;
            }
            DestroyComponent(owner.activeInHierarchy);
            owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                if (gameObject != null && gameObject.activeInHierarchy && awoken)
                {
                    if (value)
                    {
                        OnBecameEnabled();
                    }
                    else
                    {
                        OnBecameDisabled();
                    }
                }
            }
        }

        internal void SetEnabledSilently(bool value)
        {
            enabledValue = value;
        }

        public bool isActiveAndEnabled => enabledValue && gameObject != null && gameObject.activeInHierarchy && !isDestroyed;

        internal override void OnHierarchyActivated()
        {
            if (!awoken)
            {
                awoken = true;
                OnAwake();
            }
            if (enabledValue && !isDestroyed && gameObject.activeInHierarchy)
            {
                OnBecameEnabled();
            }
        }

        internal override void OnHierarchyDeactivated()
        {
            if (enabledValue && awoken)
            {
                OnBecameDisabled();
            }
        }

        internal virtual void OnAwake()
        {
        }

        internal virtual void OnBecameEnabled()
        {
        }

        internal virtual void OnBecameDisabled()
        {
        }

        internal override void OnDestroying(bool wasActive)
        {
            if (wasActive && enabledValue && awoken)
            {
                OnBecameDisabled();
            }
        }
    }
}
