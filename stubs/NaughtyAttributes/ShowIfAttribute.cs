// Stand-in for NaughtyAttributes.ShowIfAttribute (NaughtyAttributes, asset store): shows a field in
// the inspector while the named member is true. Attribute only; it keeps the condition's name.
using System;
using UnityEngine;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ShowIfAttribute : PropertyAttribute
    {
        public ShowIfAttribute(string condition)
        {
            Condition = condition;
        }

        public string Condition { get; }
    }
}
