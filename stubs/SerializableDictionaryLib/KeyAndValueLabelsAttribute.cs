// Stand-in for SerializableDictionaryLib.KeyAndValueLabelsAttribute (SerializableDictionaryLib):
// names the key and value columns of a serialized dictionary in the inspector. Attribute only; it
// keeps the two labels.
using System;
using UnityEngine;

namespace SerializableDictionaryLib
{
    [AttributeUsage(AttributeTargets.Field)]
    public class KeyAndValueLabelsAttribute : PropertyAttribute
    {
        public KeyAndValueLabelsAttribute(string keyLabel, string valueLabel)
        {
            KeyLabel = keyLabel;
            ValueLabel = valueLabel;
        }

        public string KeyLabel { get; }

        public string ValueLabel { get; }
    }
}
