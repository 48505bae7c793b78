/*
 * Reflection helpers for finding fields across a type's base classes, testing generic ancestry and
 * reading members by name. They also collect property values by type or interface, and map the
 * values reachable from a type's public static fields to the fields that hold them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Utility
{
    public static class ReflectionUtility
    {
        public static FieldInfo GetFieldRecursive(this Type type, string fieldName, BindingFlags flags)
        {
            var field = type.GetField(fieldName, flags);

            // The declared type was checked above, so each step moves to the base class and looks
            // again. It stops at the first hit or once the base is object. This is needed because
            // GetField on a derived type does not return private fields declared in its bases.
            for (var t = type;
                field == null && t.BaseType != null && t.BaseType != typeof(object);
                t = t.BaseType, field = t.GetField(fieldName, flags))
            {
            }

            return field;
        }

        public static bool IsSubclassOfGeneric(this Type toCheck, Type generic)
        {
            while (toCheck != null && toCheck != typeof(object))
            {
                // Generic types are reduced to their open definition, so passing typeof(List<>)
                // matches a type deriving from List<int>. Only the base class chain is walked, not
                // interfaces.
                var cur = toCheck.IsGenericType ? toCheck.GetGenericTypeDefinition() : toCheck;
                if (generic == cur)
                {
                    return true;
                }

                toCheck = toCheck.BaseType;
            }

            return false;
        }

        public static object GetFieldValue(object source, string fieldName)
        {
            if (source == null)
            {
                return null;
            }

            var type = source.GetType();
            var field = GetFieldRecursive(type, fieldName, BindingFlags.NonPublic | BindingFlags.Instance
                                                                                   | BindingFlags.Public);

            if (field == null)
            {
                // The property fallback ignores case, so "name" finds a property Name. When
                // neither a field nor a property exists, the result is null.
                var prop = type.GetProperty(fieldName, BindingFlags.IgnoreCase | BindingFlags.NonPublic |
                                                       BindingFlags.Public | BindingFlags.Instance);
                return prop == null ? null : prop.GetValue(source, null);
            }

            return field.GetValue(source);
        }

        public static object GetFieldValue(object source, string fieldName, int index)
        {
            var enumerator = (GetFieldValue(source, fieldName) as IEnumerable).GetEnumerator();
            // The loop calls MoveNext index+1 times. Index 0 yields the first element and index 2
            // the third; running past the end returns null.
            while (index-- >= 0)
            {
                if (!enumerator.MoveNext())
                {
                    return null;
                }
            }

            return enumerator.Current;
        }

        public static IReadOnlyList<T> GetPropertiesOfType<T>(object obj)
        {
            // The declared property type must equal T exactly, so properties typed as a subclass
            // of T are skipped.
            return obj.GetType().GetProperties()
                .Where(x => x.PropertyType == typeof(T)).Select(x => x.GetValue(obj))
                .Cast<T>().ToArray();
        }

        public static IReadOnlyList<T> GetPropertiesImplementingInterface<T>(object obj)
        {
            // The filter uses each property's declared type, not the runtime type of its value.
            return obj.GetType().GetProperties().Where(x => x.PropertyType.GetInterfaces()
                .Any(i => i == typeof(T))).Select(x => x.GetValue(obj)).Cast<T>()
                .ToArray();
        }
        
        public static IReadOnlyList<T> GetStaticPropertiesImplementingInterface<T>(Type type)
        {
            return type.GetProperties(BindingFlags.Static | BindingFlags.Public).Where(x => x.PropertyType.GetInterfaces()
                .Any(i => i == typeof(T))).Select(x => x.GetValue(null)).Cast<T>()
                .ToArray();
        }

        static void FindAllFieldsRecursion(Dictionary<object, List<FieldInfo>> objectsFields, object obj,
            FieldInfo fieldInfo)
        {
            // Class-typed values are walked field by field; only non-class values and strings
            // become dictionary keys, and equal values share one list.
            if (obj == null)
            {
                return;
            }

            // Strings are classes but are kept as leaves rather than walked. Only public instance
            // fields are followed.
            if (obj.GetType().IsClass && !(obj is string))
            {
                foreach (var field in obj.GetType().GetFields())
                {
                    FindAllFieldsRecursion(objectsFields, field.GetValue(obj), field);
                }
            }
            else
            {
                // Keys compare by value equality, so two fields both holding 5 add to the same
                // list.
                if (!objectsFields.ContainsKey(obj))
                {
                    objectsFields[obj] = new List<FieldInfo>();
                }

                objectsFields[obj].Add(fieldInfo);
            }
        }

        public static Dictionary<object, List<FieldInfo>> FindAllFields(Type type)
        {
            var dict = new Dictionary<object, List<FieldInfo>>();
            // Only public static fields are roots; one holding null adds nothing.
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public))
            {
                FindAllFieldsRecursion(dict, field.GetValue(null), field);
            }

            return dict;
        }
    }
}
