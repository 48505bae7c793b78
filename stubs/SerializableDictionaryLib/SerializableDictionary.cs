// Stand-in for SerializableDictionaryLib.SerializableDictionary (SerializableDictionaryLib): a real
// dictionary that the engine's serializer can keep. Keys and values live in two serialized lists,
// kept in step with every change; the lookup dictionary is rebuilt from them whenever the lists were
// replaced (by Instantiate's copy or JsonUtility) or no longer match it.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace SerializableDictionaryLib
{
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public class SerializableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        [SerializeField]
        private List<TKey> keys = new List<TKey>();

        [SerializeField]
        private List<TValue> values = new List<TValue>();

        [NonSerialized]
        private Dictionary<TKey, TValue> dictionary;

        [NonSerialized]
        private List<TKey> builtFromKeys;

        [NonSerialized]
        private List<TValue> builtFromValues;

        public int Count => Lookup.Count;

        public bool IsReadOnly => false;

        public ICollection<TKey> Keys => Lookup.Keys;

        public ICollection<TValue> Values => Lookup.Values;

        public TValue this[TKey key]
        {
            get => Lookup[key];
            set
            {
                var lookup = Lookup;
                if (lookup.ContainsKey(key))
                {
                    values[keys.IndexOf(key)] = value;
                }
                else
                {
                    keys.Add(key);
                    values.Add(value);
                }
                lookup[key] = value;
            }
        }

        private Dictionary<TKey, TValue> Lookup
        {
            get
            {
                if (dictionary == null || !ReferenceEquals(builtFromKeys, keys) || !ReferenceEquals(builtFromValues, values)
                    || keys.Count != dictionary.Count || values.Count != dictionary.Count)
                {
                    Rebuild();
                }
                return dictionary;
            }
        }

        public void Add(TKey key, TValue value)
        {
            Lookup.Add(key, value);
            keys.Add(key);
            values.Add(value);
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool ContainsKey(TKey key) => Lookup.ContainsKey(key);

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return Lookup.TryGetValue(item.Key, out var value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        public bool TryGetValue(TKey key, out TValue value) => Lookup.TryGetValue(key, out value);

        public bool Remove(TKey key)
        {
            if (!Lookup.Remove(key))
            {
                return false;
            }
            var index = keys.IndexOf(key);
            keys.RemoveAt(index);
            values.RemoveAt(index);
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

        public void Clear()
        {
            Lookup.Clear();
            keys.Clear();
            values.Clear();
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)Lookup).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => Lookup.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // Pairs the lists up as the inspector left them: a null key and a repeated key are dropped,
        // and a key without a value gets the default one. The lists are then rewritten in place to
        // hold exactly the dictionary's pairs.
        private void Rebuild()
        {
            keys ??= new List<TKey>();
            values ??= new List<TValue>();
            dictionary = new Dictionary<TKey, TValue>();
            var orderedKeys = new List<TKey>();
            for (var i = 0; i < keys.Count; i++)
            {
                var key = keys[i];
                if (key == null || dictionary.ContainsKey(key))
                {
                    continue;
                }
                dictionary.Add(key, i < values.Count ? values[i] : default);
                orderedKeys.Add(key);
            }
            keys.Clear();
            values.Clear();
            foreach (var key in orderedKeys)
            {
                keys.Add(key);
                values.Add(dictionary[key]);
            }
            builtFromKeys = keys;
            builtFromValues = values;
        }
    }
}
