// Stand-in for UnityEngine.Object (Unity engine): identity, names, Instantiate, Destroy and the
// engine's null comparison for destroyed objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each object gets an instance ID from a counter and a weak-reference entry that
    /// FindByInstanceId maps back, and a destroyed object compares equal to null; Instantiate
    /// copies a game object's hierarchy through ObjectCloner, or any other asset through
    /// CloneAsset, and for a component returns the matching component of the copy.
    /// </summary>
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        DontSaveInEditor = 4,
        DontSave = 52
    }

    public enum FindObjectsInactive
    {
        Include = 1
    }

    public enum FindObjectsSortMode
    {
        None
    }

    public class Object
    {
        private static int nextInstanceId = 1;

        private static readonly Dictionary<int, WeakReference<Object>> ById = new Dictionary<int, WeakReference<Object>>();

        private int instanceId;
        private string objectName = "";
        internal bool isDestroyed;

        public Object()
        {
            Track();
        }

        private void Track()
        {
            // IDs here are positive and rise by one for every object, starting at 1, unlike Unity,
            // where objects made at run time get negative IDs.
            instanceId = nextInstanceId++;
            ById[instanceId] = new WeakReference<Object>(this);
        }

        internal static Object FindByInstanceId(int id)
        {
            return ById.TryGetValue(id, out var reference) && reference.TryGetTarget(out var found) && found != null ? found : null;
        }

        public HideFlags hideFlags { get; set; }

        public virtual string name
        {
            get => objectName;
            set => objectName = value ?? "";
        }

        public int GetInstanceID() => instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;

        public override int GetHashCode() => instanceId;

        public static bool operator ==(Object x, Object y)
        {
            var xNull = ReferenceEquals(x, null) || x.isDestroyed;
            var yNull = ReferenceEquals(y, null) || y.isDestroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => exists != null;

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)InstantiateInto(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)InstantiateInto(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)InstantiateInto(original, parent, true, position, rotation);
        }

        public static Object Instantiate(Object original) => InstantiateInto(original, null, true, null, null);

        private static Object InstantiateInto(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var originalObject = original is Component c ? c.gameObject : original;
            if (!(originalObject is GameObject sourceGameObject))
            {
                var copy = ObjectCloner.CloneAsset(originalObject);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var clone = ObjectCloner.CloneHierarchy(sourceGameObject, out var map);
            clone.name = sourceGameObject.name + "(Clone)";
            if (parent != null)
            {
                clone.transform.SetParent(parent, worldPositionStays);
            }
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
            }
            if (rotation.HasValue)
            {
                clone.transform.rotation = rotation.Value;
            }
            clone.ActivateHierarchy();
            return original is Component ? map[original] : clone;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (obj == null)
            {
                return;
            }
            // With no delay and no RunFrame in progress, ScheduleDestroy destroys at once, unlike
            // Unity, which always waits until after the current update loop.
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj == null)
            {
                return;
            }
            // allowDestroyingAssets is ignored here, so assets are destroyed too, unlike Unity,
            // which refuses to destroy an asset unless it is true.
            obj.DestroyNow();
        }

        // Instantiate's copy of an asset that is not a game object: a stand-in whose data is held
        // in collections overrides this to copy them.
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.Track();
            return copy;
        }

        internal virtual void DestroyNow()
        {
            isDestroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null)
            {
                go.transform.root.gameObject.dontDestroyOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (var go in EngineLoop.LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (var component in go.components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        found.Add(component);
                    }
                }
            }
            return found.ToArray();
        }
    }
}
