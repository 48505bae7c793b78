// Stand-in for the Unity engine's serializer: which fields it keeps, the default values it gives a
// new component or asset (empty arrays, lists and strings, new [Serializable] objects, also inside
// the [Serializable] objects the fields already hold), and the copies Instantiate makes, with
// references inside a cloned hierarchy pointed at the copies and those default values wherever the
// original held null, as the engine's deserialisation gives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private const int MaxDepth = 10;
        private static readonly Dictionary<Type, FieldInfo[]> Cache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Of(Type type)
        {
            if (Cache.TryGetValue(type, out var fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(IsSerialized));
            }
            return Cache[type] = list.ToArray();
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsNotSerialized)
            {
                return false;
            }
            if (field.IsDefined(typeof(SerializeReference), true))
            {
                return true;
            }
            return (field.IsPublic || field.IsDefined(typeof(SerializeField), true)) && IsSerializableType(field.FieldType);
        }

        private static bool IsSerializableType(Type type)
        {
            if (type.IsArray)
            {
                // The element type is checked on its own, so a jagged array or a List of arrays or
                // Lists passes here and is copied; Unity's serializer does not keep fields of such
                // nested containers.
                return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(type.GetGenericArguments()[0]);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                   || (type.IsSerializable && !type.IsAbstract && !type.IsInterface && !typeof(Delegate).IsAssignableFrom(type)
                       && !(type.IsGenericType && type.Namespace == "System.Collections.Generic"));
        }

        private static bool IsReference(FieldInfo field) => field.IsDefined(typeof(SerializeReference), true);

        // Gives null serialized fields the values the engine's serializer would give them.
        internal static void Initialize(object target, int depth = 0)
        {
            if (depth > MaxDepth)
            {
                return;
            }
            foreach (var field in Of(target.GetType()))
            {
                if (IsReference(field))
                {
                    continue;
                }
                var value = field.GetValue(target);
                var type = field.FieldType;
                if (value == null)
                {
                    value = DefaultFor(type, depth);
                    if (value != null)
                    {
                        field.SetValue(target, value);
                    }
                }
                else if (!(value is Object) && !(value is string) && !(value is IEnumerable) && !type.IsPrimitive && !type.IsEnum
                         && value.GetType().IsSerializable && HasReferenceFields(value.GetType()))
                {
                    Initialize(value, depth + 1);
                    if (type.IsValueType)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static object DefaultFor(Type type, int depth)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (typeof(Object).IsAssignableFrom(type) || type.IsValueType || depth >= MaxDepth)
            {
                return null;
            }
            var instance = New(type);
            Initialize(instance, depth + 1);
            return instance;
        }

        private static bool HasReferenceFields(Type type) => Of(type).Any(f => !f.FieldType.IsValueType || HasReferenceFields(f.FieldType));

        private static object New(Type type)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : FormatterServices.GetUninitializedObject(type);
        }

        // Copies the serialized fields of source onto target; remap points references at copies.
        internal static void Copy(object source, object target, Func<Object, Object> remap)
        {
            foreach (var field in Of(source.GetType()))
            {
                // A [SerializeReference] field keeps its null.
                var declared = IsReference(field) ? null : field.FieldType;
                field.SetValue(target, CopyValue(field.GetValue(source), declared, remap, 0));
            }
        }

        // A null of a declared type becomes the value the engine's deserialisation gives it.
        private static object CopyValue(object value, Type declared, Func<Object, Object> remap, int depth)
        {
            switch (value)
            {
                case null:
                    return declared == null ? null : DefaultFor(declared, depth);
                case Object unityObject:
                    return remap(unityObject);
                case string _:
                    return value;
                case Array array:
                    var elementType = array.GetType().GetElementType();
                    var arrayCopy = Array.CreateInstance(elementType, array.Length);
                    for (var i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), declared == null ? null : elementType, remap, depth + 1), i);
                    }
                    return arrayCopy;
                case IList list when list.GetType().IsGenericType && list.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var itemType = list.GetType().GetGenericArguments()[0];
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(CopyValue(item, declared == null ? null : itemType, remap, depth + 1));
                    }
                    return listCopy;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || !type.IsSerializable || depth > MaxDepth || (type.IsValueType && !HasReferenceFields(type)))
            {
                return value;
            }
            // A [Serializable] reference type gets a new copy each time it is met. Two
            // [SerializeReference] fields on one object that held the same instance therefore hold
            // two separate instances in the copy, whereas Unity keeps such references shared
            // within the object it copies.
            var copy = type.IsValueType ? value : New(type);
            Copy(value, copy, remap);
            return copy;
        }
    }

    internal static class ObjectCloner
    {
        // Copies a game object with its children and components; map holds each original's copy.
        internal static GameObject CloneHierarchy(GameObject source, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var pairs = new List<(Component source, Component copy)>();
            var root = CloneGameObject(source, map, pairs);
            var mapping = map;
            Func<Object, Object> remap = o => mapping.TryGetValue(o, out var copy) ? copy : o;
            foreach (var (original, copy) in pairs)
            {
                SerializedFields.Copy(original, copy, remap);
                if (original is Behaviour b)
                {
                    ((Behaviour)copy).SetEnabledSilently(b.enabled);
                }
            }
            return root;
        }

        private static GameObject CloneGameObject(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            clone.SetActiveSelfSilently(source.activeSelf);
            clone.layer = source.layer;
            clone.tag = source.tag;
            clone.transform.CopyLocalFrom(source.transform);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.components.Where(c => !(c is Transform) && !c.isDestroyed))
            {
                var copy = Component.Create(component.GetType(), clone);
                clone.components.Add(copy);
                map[component] = copy;
                pairs.Add((component, copy));
            }
            foreach (var child in source.transform.Children().ToArray())
            {
                var childClone = CloneGameObject(child.gameObject, map, pairs);
                clone.transform.AttachClonedChild(childClone.transform);
            }
            return clone;
        }

        // Copies an asset (a ScriptableObject, a material, ...): a new object with the same data.
        internal static Object CloneAsset(Object source)
        {
            if (source is ScriptableObject)
            {
                return ScriptableObject.CreateInstance(source.GetType(), source);
            }
            return source.CloneAsset();
        }
    }
}
