// Stand-in for UnityEngine.GameObject (Unity engine): components, activation with the engine's
// Awake/OnEnable/OnDisable calls, one renderer at most, tags, layers and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        private bool activeSelfValue = true;
        private Transform transformValue;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var transformType = components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? typeof(RectTransform) : typeof(Transform);
            transformValue = (Transform)Component.Create(transformType, this);
            this.components.Add(transformValue);
            EngineLoop.Register(this);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform => transformValue;

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is kept as the layer in this stub, while Unity accepts only layers 0 to 31 and
        /// logs an error for others.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws when the tag is not
        /// defined in the project's tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool isStatic { get; set; }

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy => !isDestroyed && activeSelfValue && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
            {
                return;
            }
            var before = HierarchyActivity();
            activeSelfValue = value;
            ApplyActivityChanges(before);
        }

        internal Dictionary<GameObject, bool> HierarchyActivity()
        {
            var state = new Dictionary<GameObject, bool>();
            foreach (var go in transformValue.SelfAndDescendants().Select(t => t.gameObject))
            {
                state[go] = go.activeInHierarchy;
            }
            return state;
        }

        internal void ApplyActivityChanges(Dictionary<GameObject, bool> before)
        {
            foreach (var pair in before)
            {
                var go = pair.Key;
                var now = go.activeInHierarchy;
                if (now == pair.Value || go.isDestroyed)
                {
                    continue;
                }
                foreach (var component in go.components.Where(c => !c.isDestroyed).ToArray())
                {
                    if (now)
                    {
                        component.OnHierarchyActivated();
                    }
                    else
                    {
                        component.OnHierarchyDeactivated();
                    }
                }
            }
        }

        // Called once a new hierarchy is complete (Instantiate): wakes what is active.
        internal void ActivateHierarchy()
        {
            foreach (var go in transformValue.SelfAndDescendants().Select(t => t.gameObject).ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var component in go.components.ToArray())
                {
                    component.OnHierarchyActivated();
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(transformValue is RectTransform))
                {
                    ReplaceTransform((RectTransform)Component.Create(typeof(RectTransform), this));
                }
                return transformValue;
            }
            // A game object holds one renderer: a second one is refused, as the engine refuses it.
            if (typeof(Renderer).IsAssignableFrom(componentType) && GetComponent(typeof(Renderer)) is Component renderer)
            {
                Debug.LogError($"{componentType.Name} is not added to {name}: it already holds the renderer {renderer.GetType().Name}.");
                return null;
            }
            // [DisallowMultipleComponent] is not checked in this stub, so a second such component
            // is added, while Unity refuses it, logs an error and returns null.
            var component = Component.Create(componentType, this);
            components.Add(component);
            if (activeInHierarchy)
            {
                component.OnHierarchyActivated();
            }
            return component;
        }

        private void ReplaceTransform(RectTransform rectTransform)
        {
            var old = transformValue;
            rectTransform.CopyFrom(old);
            components[components.IndexOf(old)] = rectTransform;
            transformValue = rectTransform;
        }

        internal void SetClonedTransform(Transform transform)
        {
            transformValue = transform;
        }

        internal void SetActiveSelfSilently(bool value)
        {
            activeSelfValue = value;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.isDestroyed && type.IsInstanceOfType(c));

        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();

        public Component[] GetComponents(Type type) => components.Where(c => !c.isDestroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return transformValue.SelfAndDescendants()
                .Select(t => t.gameObject)
                .Where(go => includeInactive || go.activeInHierarchy)
                .SelectMany(go => go.GetComponents(type))
                .ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive) => GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray();

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            for (var t = transformValue; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    found.AddRange(t.gameObject.GetComponents(type));
                }
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var received = false;
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                received |= Messages.Send(behaviour, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }

        /// <summary>
        /// The options argument is ignored here: every object is sent DontRequireReceiver, so no
        /// error is logged when nothing receives the message, while Unity logs one under
        /// RequireReceiver.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var go in transformValue.SelfAndDescendants().Select(t => t.gameObject).Where(go => go.activeInHierarchy).ToArray())
            {
                go.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            }
        }

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            foreach (var child in transformValue.Children().ToArray())
            {
                child.gameObject.DestroyNow();
            }
            var wasActive = activeInHierarchy;
            // As in the engine, every script gets its destroy messages while all the components of
            // the object still exist.
            foreach (var component in components.ToArray())
            {
                component.SendDestroyMessages(wasActive);
            }
            foreach (var component in components.ToArray())
            {
                component.DestroyComponent(wasActive);
            }
            transformValue.DetachSilently();
            base.DestroyNow();
            EngineLoop.Unregister(this);
        }
    }

    // Calls the engine's messages (Awake, Start, OnDestroy, SendMessage targets) by name.
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string methodName)
        {
            if (Cache.TryGetValue((type, methodName), out var found))
            {
                return found;
            }
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == methodName && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    .OrderBy(m => m.GetParameters().Length)
                    .FirstOrDefault();
                if (found != null)
                {
                    break;
                }
            }
            Cache[(type, methodName)] = found;
            return found;
        }

        // Returns whether the target had the method; exceptions are logged, as the engine does.
        internal static bool Send(Object target, string methodName, object value = null)
        {
            var method = Find(target.GetType(), methodName);
            if (method == null)
            {
                return false;
            }
            try
            {
                var parameters = method.GetParameters();
                var result = method.Invoke(target, parameters.Length == 0 ? null : new[] { value });
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour behaviour)
                {
                    behaviour.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
    }
}
